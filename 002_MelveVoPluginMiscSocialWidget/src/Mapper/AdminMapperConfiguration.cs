/*
 * Defines the AutoMapper maps between the social widget record and its admin model, with order 0
 * among the ordered profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using MelveVo.Plugin.Misc.SocialWidget.Models.Admin;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.SocialWidget.Mapper
{
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public AdminMapperConfiguration()
        {
            // The select lists, checked buttons, chosen store ids and view path exist only on the
            // model, so this map leaves them unset.
            CreateMap<SocialWidgetRec, SocialWidgetRecModel>()
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableWidgets, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableStores, mo => mo.Ignore())
                .ForMember(dest => dest.SelectedStoreIds, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableSocialButtons, mo => mo.Ignore())
                .ForMember(dest => dest.CheckedSocialButtons, mo => mo.Ignore())
                .ForMember(dest => dest.PathView, mo => mo.Ignore());

            // On the way back LimitedToStores is ignored, so mapping onto a loaded record keeps
            // the flag it already had.
            CreateMap<SocialWidgetRecModel, SocialWidgetRec>()
                .ForMember(dest => dest.LimitedToStores, mo => mo.Ignore());
        }

        public int Order => 0;
    }
}
