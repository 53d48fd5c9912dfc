/*
 * Navigation tree for article groups, with the ids of the currently open group and article; each
 * line model pairs one group with those ids.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleGroupNavigationModel : BaseNopModel, ICloneable
    {
        public ArticleGroupNavigationModel()
        {
            ArticleGroups = new List<ArticleGroupSimpleModel>();
        }

        public int CurrentArtcileGroupId { get; set; }
        public int CurrentArtcileId { get; set; }
        public bool UseRootGroupAsAHeader { get; set; }

        public List<ArticleGroupSimpleModel> ArticleGroups { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same ArticleGroups list and group
        /// objects with the original; reachable only through an ICloneable cast.
        /// </summary>
        object ICloneable.Clone()
        {
            var newInstance = (ArticleGroupNavigationModel)MemberwiseClone();

            return newInstance;
        }

        #region Nested classes

        public record ArticleGroupLineModel : BaseNopModel
        {
            public int CurrentArtcileGroupId { get; set; }
            public int CurrentArtcileId { get; set; }
            public ArticleGroupSimpleModel ArticleGroup { get; set; }
        }

        #endregion
    }
}
