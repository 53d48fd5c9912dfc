/*
 * Defines the AutoMapper maps between the sticker entity and its admin model in both directions.
 * Order places this profile among the host's ordered mapper profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.StickerManager.Infrastructure
{
    /// <summary>
    /// Maps the sticker record to its admin model and back
    /// </summary>
    public class MapperConfiguration : Profile, IOrderedMapperProfile
    {
        public MapperConfiguration()
        {
            // CustomProperties exists only on the model, so it is ignored and the map has no
            // unmapped destination member.
            CreateMap<StickerRecord, StickerRecordModel>()
                .ForMember(model => model.CustomProperties, options => options.Ignore());
            // On the way back, the Has flags, the store and ACL limits, AlignmentType and Deleted
            // are ignored. Mapping an edited model onto a loaded entity therefore leaves those
            // stored values as they were.
            CreateMap<StickerRecordModel, StickerRecord>()
                .ForMember(entity => entity.Deleted, options => options.Ignore())
                .ForMember(entity => entity.HasProducts, options => options.Ignore())
                .ForMember(entity => entity.HasCategories, options => options.Ignore())
                .ForMember(entity => entity.HasManufacturers, options => options.Ignore())
                .ForMember(entity => entity.HasConditions, options => options.Ignore())
                .ForMember(entity => entity.LimitedToStores, options => options.Ignore())
                .ForMember(entity => entity.SubjectToAcl, options => options.Ignore())
                .ForMember(entity => entity.AlignmentType, options => options.Ignore());
        }

        public int Order => 1;
    }
}
