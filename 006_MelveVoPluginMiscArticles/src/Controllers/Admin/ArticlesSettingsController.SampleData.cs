/*
 * Seeds the articles plugin with demo content for an authorized admin. It picks up to four
 * published product ids and two published category ids from the store, inserts eleven article
 * groups with each parent before its children, and then inserts three articles linked to those
 * groups, products and categories. Each article gets a picture from the plugin's SampleImages
 * folder when that works. Slug records are written only after the groups and articles are
 * inserted, because they store each entity's Id; the article read cache is then cleared and the
 * browser is sent to the article list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Security;
using MelveVo.Plugin.Misc.Articles.Validators;
using MelveVo.Plugin.Misc.Articles.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Controllers;
using Nop.Services.Messages;
using Nop.Core.Domain.Seo;
using Nop.Services.Seo;

using Nop.Services.Media;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
	public partial class ArticlesSettingsController : BasePluginController
	{
		/// <summary>
		/// Handles the admin request that fills the plugin with sample data and, once everything is
		/// inserted, redirects to the List action of ArticleAdmin.
		/// </summary>
		public IActionResult CreateSampleData()
		{
            // The permission check runs before any read or write, so a user without
            // AccessManageArticle gets the access denied view and nothing is inserted.
            if (!permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
            {
                return AccessDeniedView();
            }
            // Every sample article takes its ArticleTemplateId from this first template row, so
            // the action needs at least one article template row to be present.
            var defaultArticleTemplate = articleTemplateRepository.Table.FirstOrDefault();

            //get ids of products displayed on the home page
            var productsOnHomepage = productService.GetAllProductsDisplayedOnHomepage();

            // Zero means not found yet. The loops below fill these four slots in order and never
            // overwrite a slot once it holds an id.
            var firstProductId = 0;
            var secondProductId = 0;
            var thirdProductId = 0;
            var fourProductId = 0;

            //get first four products, or 0 if there is a lack of products
            foreach (var product in productsOnHomepage)
            {
                // Only non-null, undeleted, published products count. Each accepted product fills
                // the first empty slot, and the continue skips the break test. With homepage
                // products A, B, C, D, E the slots get A to D, and the loop stops on E, one item
                // after the last slot is filled.
                if (product != null && !product.Deleted && product.Published)
                {
                    if (firstProductId == 0)
                    {
                        firstProductId = product.Id;
                        continue;
                    }
                    if (secondProductId == 0)
                    {
                        secondProductId = product.Id;
                        continue;
                    }
                    if (thirdProductId == 0)
                    {
                        thirdProductId = product.Id;
                        continue;
                    }
                    if (fourProductId == 0)
                    {
                        fourProductId = product.Id;
                        continue;
                    }
                }

                // Reached only for a product that was filtered out or found no empty slot, which
                // is why the break comes one iteration after the fourth id is taken.
                if (firstProductId != 0 && secondProductId != 0 && thirdProductId != 0 && fourProductId != 0)
                {
                    //break, if we have all we need
                    break;
                }
            }

            //if we don't find products in the home page
            if (firstProductId == 0 || secondProductId == 0 || thirdProductId == 0 || fourProductId == 0)
            {
                // Falls back to the whole catalogue, loaded as a single page of int.MaxValue size,
                // to fill whatever slots the homepage left empty; slots already filled keep their
                // homepage ids.
                var allproducts = productService.SearchProducts(pageIndex: 0, pageSize: int.MaxValue);
                foreach (var product in allproducts)
                {
                    // Same filter and slot-filling rule as the homepage loop. If the store has
                    // fewer than four matching products, the remaining ids stay 0 and are still
                    // written as ArticleProduct rows below.
                    if (product != null && !product.Deleted && product.Published)
                    {
                        if (firstProductId == 0)
                        {
                            firstProductId = product.Id;
                            continue;
                        }
                        if (secondProductId == 0)
                        {
                            secondProductId = product.Id;
                            continue;
                        }
                        if (thirdProductId == 0)
                        {
                            thirdProductId = product.Id;
                            continue;
                        }
                        if (fourProductId == 0)
                        {
                            fourProductId = product.Id;
                            continue;
                        }
                    }

                    if (firstProductId != 0 && secondProductId != 0 && thirdProductId != 0 && fourProductId != 0)
                    {
                        //break, if we have all we need
                        break;
                    }
                }
            }

            //get category ids for sample data, we need 2 ids
            var firstCategoryId = 0;
            var secondCategoryId = 0;
            // Only the first two published, undeleted categories, in the order GetAllCategories
            // returns them, are used. With one such category secondCategoryId stays 0, and with
            // none both stay 0.
            var categories = categoryService.GetAllCategories();
            foreach (var category in categories)
            {
                if (category != null && !category.Deleted && category.Published)
                {
                    if (firstCategoryId == 0)
                    {
                        firstCategoryId = category.Id;
                        continue;
                    }
                    if (secondCategoryId == 0)
                    {
                        secondCategoryId = category.Id;
                        continue;
                    }
                }

                // As in the product loops, this test is reached only when the current category
                // filled no slot.
                if (firstCategoryId != 0 && secondCategoryId != 0)
                {
                    //break, if we have all we need
                    break;
                }
            }

            //create and insert article groups
            var articleGroupes = new List<ArticleGroup>();
            // Top-level groups use ParentGroupId 0. The articleGroupes list collects every group
            // so that slugs can be created for all eleven once they are inserted.
            var articleGroup1 = new ArticleGroup
            {
                Name = "Groupe 1",
                ParentGroupId = 0,
                MetaKeywords = "Groupe 1",
                MetaDescription = "Groupe 1",
                MetaTitle = "Groupe 1",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup1);
            //repository
            articleGroupRepository.Insert(articleGroup1);
            var articleGroup2 = new ArticleGroup
            {
                Name = "Groupe 2",
                ParentGroupId = 0,
                MetaKeywords = "Groupe 2",
                MetaDescription = "Groupe 2",
                MetaTitle = "Groupe 2",
                Published = true,
                DisplayOrder = 2,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup2);
            //repository
            articleGroupRepository.Insert(articleGroup2);
            // The three Blog groups are further top-level groups, all with DisplayOrder 1; Blog 3
            // is held in articleGroup10.
            var articleGroup3 = new ArticleGroup
            {
                Name = "Blog 1",
                ParentGroupId = 0,
                MetaKeywords = "Blog 1 Meta keywords",
                MetaDescription = "Blog 1 Meta description",
                MetaTitle = "Blog 1 Meta title",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup3);
            //repository
            articleGroupRepository.Insert(articleGroup3);
            var articleGroup4 = new ArticleGroup
            {
                Name = "Blog 2",
                ParentGroupId = 0,
                MetaKeywords = "Blog 2 Meta keywords",
                MetaDescription = "Blog 2 Meta description",
                MetaTitle = "Blog 2 Meta title",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup4);
            //repository
            articleGroupRepository.Insert(articleGroup4);
            var articleGroup10 = new ArticleGroup
            {
                Name = "Blog 3",
                ParentGroupId = 0,
                MetaKeywords = "Blog 3 Meta keywords",
                MetaDescription = "Blog 3 Meta description",
                MetaTitle = "Blog 3 Meta title",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup10);
            //repository
            articleGroupRepository.Insert(articleGroup10);
            // Child groups read their parent's Id only after the parent's Insert call. A child
            // built before that call would read the Id the parent had before being inserted, so
            // keep each parent's block ahead of its children.
            var articleGroup5 = new ArticleGroup
            {
                Name = "Groupe 1-1",
                ParentGroupId = articleGroup1.Id,
                MetaKeywords = "Groupe 1-1",
                MetaDescription = "Groupe 1-1",
                MetaTitle = "Groupe 1-1",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup5);
            //repository
            articleGroupRepository.Insert(articleGroup5);
            var articleGroup6 = new ArticleGroup
            {
                Name = "Groupe 1-2",
                ParentGroupId = articleGroup1.Id,
                MetaKeywords = "Groupe 1-2",
                MetaDescription = "Groupe 1-2 Meta description",
                MetaTitle = "Groupe 1-2",
                Published = true,
                DisplayOrder = 2,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup6);
            //repository
            articleGroupRepository.Insert(articleGroup6);
            var articleGroup11 = new ArticleGroup
            {
                Name = "Groupe 1-3",
                ParentGroupId = articleGroup1.Id,
                MetaKeywords = "Groupe 1-3",
                MetaDescription = "Groupe 1-3",
                MetaTitle = "Groupe 1-3",
                Published = true,
                DisplayOrder = 2,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup11);
            //repository
            articleGroupRepository.Insert(articleGroup11);
            // articleGroup7 and articleGroup8 both take articleGroup6 as parent, and articleGroup9
            // sits below articleGroup8. That makes articleGroup9 the deepest group, and all three
            // articles link to it.
            var articleGroup7 = new ArticleGroup
            {
                Name = "Groupe 1-2-1",
                ParentGroupId = articleGroup6.Id,
                MetaKeywords = "Groupe 1-2-1",
                MetaDescription = "Groupe 1-2-1",
                MetaTitle = "Groupe 1-2-1",
                Published = true,
                DisplayOrder = 2,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup7);
            //repository
            articleGroupRepository.Insert(articleGroup7);
            var articleGroup8 = new ArticleGroup
            {
                Name = "Groupe 1-2-1-1",
                ParentGroupId = articleGroup6.Id,
                MetaKeywords = "Groupe 1-2-1-1",
                MetaDescription = "Groupe 1-2-1-1",
                MetaTitle = "Groupe 1-2-1-1",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup8);
            //repository
            articleGroupRepository.Insert(articleGroup8);
            var articleGroup9 = new ArticleGroup
            {
                Name = "Groupe 1-2-1-1-1",
                ParentGroupId = articleGroup8.Id,
                MetaKeywords = "Groupe 1-2-1-1-1",
                MetaDescription = "Groupe 1-2-1-1-1",
                MetaTitle = "Groupe 1-2-1-1-1",
                Published = true,
                DisplayOrder = 1,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            articleGroupes.Add(articleGroup9);
            //repository
            articleGroupRepository.Insert(articleGroup9);

            // Runs after all inserts because each UrlRecord stores the group's Id. The empty
            // seName argument leaves the group Name as the source text for the slug, and the final
            // true asks for a non-empty result.
            foreach (var ag in articleGroupes)
            {
                urlRecordRepository.Insert(new UrlRecord
                {
                    EntityId = ag.Id,
                    EntityName = "ArticleGroup",
                    LanguageId = 0,
                    IsActive = true,
                    Slug = urlRecordService.ValidateSeName(ag, "", ag.Name, true)
                });
            }

            var pictureService = EngineContext.Current.Resolve<IPictureService>();

            //get the path to the folder with sample image files
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            // Maps the plugin's SampleImages folder to a physical path. The three article images
            // are read from it as article.jpg, article2.jpg and article3.jpg.
            var sampleImagesPath = fileProvider.MapPath("~/Plugins/MelveVo.Plugin.Misc.Articles/SampleImages/");
            // Reused for all three articles. Each try block either sets it to the new picture's Id
            // or resets it to 0, so an article never keeps the previous article's picture.
            var pictureId = 0;
            var articles = new List<Article>();
            // Any exception from reading the file or inserting the picture is swallowed and leaves
            // pictureId at 0, so a missing image file does not stop the sample data from being
            // created.
            try
            {
                //the images should be in the following format ({image name}.extension)
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(sampleImagesPath + "article.jpg"), MimeTypes.ImageJpeg,
                    pictureService.GetPictureSeName("articleName")).Id;
            }
            catch { pictureId = 0; }

            //first article
            var article1 = new Article
            {
                IncludeInSitemap = true,
                Title = "Article 1",
                Body = "", //Body will be next
                MetaKeywords = "Meta keywords",
                MetaDescription = "Meta keywords",
                MetaTitle = "Article 1",
                Published = true,
                PictureId = pictureId,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                DateUtc = DateTime.UtcNow,
                ArticleTemplateId = defaultArticleTemplate.Id
            };

            // The body is HTML with two paragraphs of filler text, and all three articles use this
            // same text.
            article1.Body = "<p>" +
                                "Aenean non mi velit. Vivamus rhoncus ex vel mauris eleifend pharetra vitae aliquet enim. Aliquam consectetur lorem ac nulla faucibus vel viverra libero suscipit. Pellentesque pretium sapien at nulla faucibus sit amet cursus dui posuere. Vivamus dictum tincidunt tincidunt. Sed non venenatis est. Phasellus vehicula mollis volutpat." +
                            "</p>" +
                            "<p>" +
                                "Quisque lacus lacus, cursus id vulputate eget, sagittis eu enim. Sed vehicula euismod nunc, eu ornare enim viverra id. Aliquam in leo est, eu bibendum elit." +
                            "</p>";
            // The articles list gathers the three articles so their slugs can be written once each
            // one has been inserted.
            articles.Add(article1);
            //article groups
            article1.ArticleToGroupRecords.Add(new ArticleToGroup
            {
                ArticleGroup = articleGroup9,
                DisplayOrder = 1,
            });
            // Article 1 links to two groups, articleGroup9 and articleGroup11, to the first two
            // product slots and to the first category slot. All these links are added to its
            // collections before the article's Insert call.
            article1.ArticleToGroupRecords.Add(new ArticleToGroup
            {
                ArticleGroup = articleGroup11,
                DisplayOrder = 1,
            });
            //products
            article1.ArticleProductRecords.Add(new ArticleProduct
            {
                ProductId = firstProductId,
                DisplayOrder = 1
            });
            article1.ArticleProductRecords.Add(new ArticleProduct
            {
                ProductId = secondProductId,
                DisplayOrder = 1
            });
            //categories
            article1.ArticleCategoryRecords.Add(new ArticleCategory
            {
                CategoryId = firstCategoryId,
                DisplayOrder = 1
            });

            //repository
            articleRepository.Insert(article1);

            // Second image; on failure pictureId goes back to 0 rather than keeping the first
            // article's picture id.
            try
            {
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(sampleImagesPath + "article2.jpg"), MimeTypes.ImageJpeg,
                    pictureService.GetPictureSeName("articleName")).Id;
            }
            catch { pictureId = 0; }

            //second article
            var article2 = new Article
            {
                IncludeInSitemap = true,
                Title = "Article 2",
                Body = "", //Body will be next
                MetaKeywords = "Meta keywords Article 2",
                MetaDescription = "Meta description",
                MetaTitle = "Article2 Meta title",
                Published = true,
                PictureId = pictureId,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                DateUtc = DateTime.UtcNow,
                ArticleTemplateId = defaultArticleTemplate.Id
            };
            article2.Body = "<p>" +
                            "Aenean non mi velit. Vivamus rhoncus ex vel mauris eleifend pharetra vitae aliquet enim. Aliquam consectetur lorem ac nulla faucibus vel viverra libero suscipit. Pellentesque pretium sapien at nulla faucibus sit amet cursus dui posuere. Vivamus dictum tincidunt tincidunt. Sed non venenatis est. Phasellus vehicula mollis volutpat." +
                        "</p>" +
                        "<p>" +
                            "Quisque lacus lacus, cursus id vulputate eget, sagittis eu enim. Sed vehicula euismod nunc, eu ornare enim viverra id. Aliquam in leo est, eu bibendum elit." +
                        "</p>";
            // Article 2 shares articleGroup9 with Article 1, takes product slots two and three and
            // the second category slot. With enough products, the first two articles therefore
            // share secondProductId.
            articles.Add(article2);
            //article groups
            article2.ArticleToGroupRecords.Add(new ArticleToGroup
            {
                ArticleGroup = articleGroup9,
                DisplayOrder = 0
            });
            //products
            article2.ArticleProductRecords.Add(new ArticleProduct
            {
                ProductId = secondProductId,
                DisplayOrder = 1
            });
            article2.ArticleProductRecords.Add(new ArticleProduct
            {
                ProductId = thirdProductId,
                DisplayOrder = 1
            });
            //categories
            article2.ArticleCategoryRecords.Add(new ArticleCategory
            {
                CategoryId = secondCategoryId,
                DisplayOrder = 1
            });

            //repository
            articleRepository.Insert(article2);

            // Third image, with the same fallback to 0 as the first two.
            try
            {
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(sampleImagesPath + "article3.jpg"), MimeTypes.ImageJpeg,
                    pictureService.GetPictureSeName("articleName")).Id;
            }
            catch { pictureId = 0; }

            //Third article
            var article3 = new Article
            {
                IncludeInSitemap = true,
                Title = "Article 3",
                Body = "", //Body will be next
                MetaKeywords = "Meta keywords Article 3",
                MetaDescription = "Meta description Article 3",
                MetaTitle = "Article3 Meta title",
                Published = true,
                PictureId = pictureId,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                DateUtc = DateTime.UtcNow,
                ArticleTemplateId = defaultArticleTemplate.Id
            };

            article3.Body = "<p>" +
                            "Aenean non mi velit. Vivamus rhoncus ex vel mauris eleifend pharetra vitae aliquet enim. Aliquam consectetur lorem ac nulla faucibus vel viverra libero suscipit. Pellentesque pretium sapien at nulla faucibus sit amet cursus dui posuere. Vivamus dictum tincidunt tincidunt. Sed non venenatis est. Phasellus vehicula mollis volutpat." +
                        "</p>" +
                        "<p>" +
                            "Quisque lacus lacus, cursus id vulputate eget, sagittis eu enim. Sed vehicula euismod nunc, eu ornare enim viverra id. Aliquam in leo est, eu bibendum elit." +
                        "</p>";
            // Article 3 gets only the fourth product slot and no category link. If the store had
            // fewer than four matching products, its ArticleProduct row carries ProductId 0.
            articles.Add(article3);
            //article groups
            article3.ArticleToGroupRecords.Add(new ArticleToGroup
            {
                ArticleGroup = articleGroup9,
                DisplayOrder = 0
            });
            //products
            article3.ArticleProductRecords.Add(new ArticleProduct
            {
                ProductId = fourProductId,
                DisplayOrder = 1
            });

            //repository
            articleRepository.Insert(article3);

            // Slugs come from each article's Title and are written only now, after
            // articleRepository.Insert has run for all three articles.
            foreach (var a in articles)
            {
                urlRecordRepository.Insert(new UrlRecord
                {
                    EntityId = a.Id,
                    EntityName = "Article",
                    LanguageId = 0,
                    IsActive = true,
                    Slug = urlRecordService.ValidateSeName(a, "", a.Title, true)
                });
            }

            //clear cache
            EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            // The cache removal above comes first, so pages read after this redirect do not reuse
            // article entries cached before these inserts.
            return RedirectToAction("List", "ArticleAdmin");
        }
	}
}
