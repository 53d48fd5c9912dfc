/*
 * Runs at application start and upgrades the articles plugin's stored settings and data step by
 * step, keyed on the Version number kept in ArticlesSettings. It first checks that the plugin is
 * installed and that its settings resolve. It then walks a chain of version thresholds in
 * ascending order. Each block whose threshold is above the stored version sets new defaults,
 * raises Version, saves the settings and may run a database script or create URL slugs, a topic,
 * permissions or a message template. Because Version is raised and saved inside each block, an
 * upgraded site skips those blocks on later starts, while a site at an old version runs every
 * later block in one pass.
 */
using MelveVo.Plugin.Misc.Articles.Data;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Topics;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using MelveVo.Plugin.Misc.Articles.Logger;
using System;
using Nop.Core.Domain.Customers;
using MelveVo.Plugin.Misc.Articles.Services;
using Nop.Core.Domain.Security;
using Nop.Services.Security;
using MelveVo.Plugin.Misc.Articles.Security;
using System.Linq.Expressions;
using Nop.Services.Topics;
using Nop.Services.Seo;
using Nop.Core.Data;
using System.Linq;

namespace MelveVo.Plugin.Misc.Articles
{
    public class UpdateStartUpTask : IStartupTask
    {
        #region Methods

        public void Execute()
        {
            //this code will be executed when application starts

            PluginDescriptor pluginDescriptor = EngineContext.Current.Resolve<IPluginService>().GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            // Returns at once when the plugin is not found among installed plugins or is not
            // marked installed, so nothing is touched for a plugin that is not set up.
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;

            var setting = EngineContext.Current.Resolve<ISettingService>();
            ArticleObjectContext sqlserverDataContext = EngineContext.Current.Resolve<ArticleObjectContext>();
            ArticlesSettings settings = null;
            // Resolving the settings can throw. Any exception is swallowed and treated as missing
            // settings, which ends the upgrade just below.
            try
            {
                settings = EngineContext.Current.Resolve<ArticlesSettings>();
            }
            catch
            {
                settings = null;
            }

            if (settings == null)
                return;

            // Example: a stored Version of 121 skips this block and the next, then runs every
            // block from 122 up to 302. The blocks must stay in ascending order, since each one
            // compares against the value the previous block may have raised.
            if (settings.Version < 108)
            {
                settings.Version = 108;

                settings.ArticleSearchTermMinimumLength = 3;
                // The search page size is copied from the existing PageSize as it stands at
                // upgrade time.
                settings.SearchPageArticlesPerPage = settings.PageSize;

                setting.SaveSetting(settings);
            }

            if (settings.Version < 121)
            {
                settings.Version = 121;

                settings.OpenGraphMetaTags = true;
                settings.TwitterMetaTags = true;
           
                setting.SaveSetting(settings);
            }

            if (settings.Version < 122)
            {
                settings.Version = 122;

                // Settings are saved before the script runs, so the stored version is already 122
                // when the script is given that same number.
                setting.SaveSetting(settings);

                sqlserverDataContext.UpdateInstallationScript(settings.Version);

                //вставить в таблицу UrlRecord адреса групп статей
                var _articleService = EngineContext.Current.Resolve<IArticleService>();
                var _urlRecordRepository = EngineContext.Current.Resolve<IRepository<UrlRecord>>();
                var _urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
                // Every article group returned gets a URL record in the block below, so slugs
                // exist for groups created before this version.
                foreach (var ag in _articleService.GetAllArticleGroups("", 0, int.MaxValue - 1, true))
                {
                    // Inserts directly through the repository for language 0, with a slug made
                    // unique by ValidateSeName from the group's name.
                    _urlRecordRepository.Insert(new UrlRecord
                    {
                        EntityId = ag.Id,
                        EntityName = "ArticleGroup",
                        LanguageId = 0,
                        IsActive = true,
                        Slug = _urlRecordService.ValidateSeName(
                            ag, string.Empty, ag.Name, true)
                    });
                }

                //вставить страницу "Полезные материалы"
                var _topicTemplateService = EngineContext.Current.Resolve<ITopicTemplateService>();
                var _topicService = EngineContext.Current.Resolve<ITopicService>();             
                
                var templates = _topicTemplateService.GetAllTopicTemplates();
                // Prefers the template named TopicTemplate.ArticleGroupDisplayMode and falls back
                // to the first template. If there are no templates at all, templateId stays 1.
                var template = templates.FirstOrDefault(tt => tt.Name == $"TopicTemplate.ArticleGroupDisplayMode");
                if (template == null)
                    template = templates.FirstOrDefault();

                int templateId = 1;
                if (template != null)
                    templateId = template.Id;

                string systemName = "ArticleGroups";
                //first try to get a topic with the specified system name
                var topic = _topicService.GetTopicBySystemName(systemName, 0, false);
                if (topic == null)
                {
                    topic = new Topic
                    {
                        SystemName = systemName,
                        IncludeInSitemap = false,
                        IsPasswordProtected = false,
                        IncludeInFooterColumn1 = false,
                        DisplayOrder = 0,
                        Published = true,
                        Title = "",
                        Body = $"",
                        TopicTemplateId = templateId
                    };
                    _topicService.InsertTopic(topic);
                }
            }

            if (settings.Version < 124)
            {
                settings.Version = 124;

                settings.Newsline_Enable = false;
                settings.Newsline_WidgetZone = "home_page_top";
                settings.Newsline_PageSize = 4;
                settings.Newsline_CharsInSmallDescription = 50;
                settings.Newsline_ArticleThumbPictureSize = 60;

                setting.SaveSetting(settings);
            }

            if (settings.Version < 125)
            {
                settings.Version = 125;

                settings.EachRootCategoryHasPersonalTree = false;

                setting.SaveSetting(settings);
            }

            if (settings.Version < 131)
            {
                settings.Version = 131;

                setting.SaveSetting(settings);
                // Installs the plugin's permission records through the permission service once the
                // new version has been saved.
                EngineContext.Current.Resolve<IPermissionService>().InstallPermissions(new ArticlePermissionProvider());
            }

            if (settings.Version < 205)
            {
                settings.Version = 205;

                setting.SaveSetting(settings);

                sqlserverDataContext.UpdateInstallationScript(settings.Version);

                //вставить УрлРекорд для новых полей групп статей
                var _articleService = EngineContext.Current.Resolve<IArticleService>();
                var _urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
                foreach (var ag in _articleService.GetAllArticleGroups("", 0, int.MaxValue - 1, true))
                {
                    // Only groups with no active slug for language 0 get one, so groups that
                    // received a record at version 122 are left as they are.
                    var slug = _urlRecordService.GetActiveSlug(ag.Id, "ArticleGroup", 0);
                    if (string.IsNullOrWhiteSpace(slug))
                    {
                        _urlRecordService.SaveSlug(ag, ag.Name, 0);
                    }
                }

                //вставить EmailAccountId в таблицу MessageTemplate
                var _emailAccountRepository = EngineContext.Current.Resolve<IRepository<EmailAccount>>();
                // Uses the first email account in the table. With no account the whole template
                // step is skipped, and since Version 205 is already saved, it is not retried on
                // later starts.
                var _emailAccount = _emailAccountRepository.Table.FirstOrDefault();
                if (_emailAccount != null)
                {
                    //MessageTemplate.OnBlogCommentNotification
                    var _messageTemplateRepository = EngineContext.Current.Resolve<IRepository<MessageTemplate>>();
                    // Matches on the name without regard to case, so an existing comment
                    // notification template is not inserted a second time.
                    var template = _messageTemplateRepository.TableNoTracking
                        .FirstOrDefault(tt => tt.Name.Equals(MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION, StringComparison.InvariantCultureIgnoreCase));
                    if (template == null)
                    {
                        template = new MessageTemplate
                        {
                            Name = MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION,
                            Subject = "%Store.Name%. Новый комментарий к статье",
                            Body = $"<p><a href=\"%Store.URL%\">%Store.Name%</a> <br /><br />На вашем сайте новый комментарий. <br /><br />Login: %Customer.Email%</p>",
                            IsActive = true,
                            EmailAccountId = _emailAccount.Id
                        };
                        _messageTemplateRepository.Insert(template);
                    }
                }
            }

            if (settings.Version < 302)
            {
                settings.Version = 302;

                setting.SaveSetting(settings);

                // Version 302 only runs its database script and adds no settings or records.
                sqlserverDataContext.UpdateInstallationScript(settings.Version);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets order of this startup task implementation
        /// </summary>
        public int Order
        {
            get
            {
                // Position of this task among the application's startup tasks, which are run
                // sorted by this value.
                return 100;
            }
        }

        #endregion
    }
}
