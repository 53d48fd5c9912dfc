/*
 * Public view model for a single article page: SEO meta fields, title, author, body and picture,
 * social-sharing meta flags and ids, an optional breadcrumb, and the article's tags and comments
 * with a blank form for a new comment. The constructor creates the tag and comment lists, the
 * comment form and the breadcrumb, so a view can read them without null checks. PictureModel is
 * not created and stays null until assigned.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Media;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleDetailsModel : BaseNopEntityModel
    {
        public ArticleDetailsModel()
        {
            Tags = new List<string>();
            Comments = new List<CommentModel>();
            AddNewComment = new AddArticleCommentModel();
            Breadcrumb = new ArticleBreadCrumbModel();
        }

        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public string MetaTitle { get; set; }
        public string SeName { get; set; }

        public string Title { get; set; }
        public string Author { get; set; }

        public string Body { get; set; }

        public PictureModel PictureModel { get; set; }

        public string StoreName { get; set; }
        public DateTime DateUserTimeZone { get; set; }

        public bool OpenGraphMetaTags { get; set; }
        public string OpenGraphMetaTags_Facebook_appId { get; set; }
        public string OpenGraphMetaTags_Facebook_admins { get; set; }
        public string OpenGraphMetaTags_Vk_appId { get; set; }
        public bool TwitterMetaTags { get; set; }
        public string LdJsonScript { get; set; }

        public bool DisplayBreadcrumb { get; set; }
        public ArticleBreadCrumbModel Breadcrumb { get; set; }

        /// <summary>
        /// Set independently of Comments, so it need not equal Comments.Count.
        /// </summary>
        public int NumberOfComments { get; set; }
        public bool AllowComments { get; set; }
        public IList<string> Tags { get; set; }
        public IList<CommentModel> Comments { get; set; }

        public AddArticleCommentModel AddNewComment { get; set; }

        #region Nested classes
        /// <summary>
        /// One displayed comment: who posted it, their avatar address, the text and its creation
        /// time.
        /// </summary>
        public record CommentModel : BaseNopEntityModel
            {
                public int CustomerId { get; set; }
                public string CustomerName { get; set; }
                public string CustomerAvatarUrl { get; set; }
                public string CommentText { get; set; }
                public DateTime CreatedOn { get; set; }
                public bool AllowViewingProfiles { get; set; }
            }

            #endregion
        }
    }
