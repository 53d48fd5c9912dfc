/*
 * Defines two-way AutoMapper mappings between the sticker entity and its admin model. The mapper
 * picks this profile up through IOrderedMapperProfile.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Models.Admin;
using Nop.Core.Infrastructure.Mapper;



namespace MelveVo.Plugin.Misc.Stickers.Mapper.Admin
{
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public AdminMapperConfiguration()
        {
            // Ignored members get no value from the entity and keep their defaults after mapping,
            // and configuration validation does not flag them as unmapped.
            CreateMap<StickerRecord, StickerRecordModel>()
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore())
                .ForMember(dest => dest.NumberOfAvailableCategories, mo => mo.Ignore())
                .ForMember(dest => dest.NumberOfAvailableManufacturers, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableAlignmentTypes, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableDiscounts, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableCustomerRoles, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableStores, mo => mo.Ignore());


            // Deleted and AlignmentType are skipped, so mapping a model onto an existing record
            // leaves those two values unchanged.
            CreateMap<StickerRecordModel, StickerRecord>()
                .ForMember(dest => dest.Deleted, mo => mo.Ignore())
                .ForMember(dest => dest.AlignmentType, mo => mo.Ignore());
        }

        /// <summary>
        /// Profiles are applied in ascending Order.
        /// </summary>
        public int Order => 0;
    }
}
