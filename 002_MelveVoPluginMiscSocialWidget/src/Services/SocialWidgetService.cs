/*
 * Provides create, read, update and delete access to social widget records, and answers, for the
 * current store, which widget zones the plugin renders in and which records belong to a given
 * zone. Both lookups go through the static cache with keys that include the store id. Insert,
 * update and delete remove cached entries under the plugin's pattern prefix and then publish the
 * matching entity event. On SQL Server the lookups run raw SQL filtered by store_id; on other data
 * providers they load the table and filter in memory by store mapping. Debug output goes through
 * DebugMsg to the file logger when the settings enable it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using Nop.Services.Events;
using MelveVo.Plugin.Misc.SocialWidget.Data;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Web.Framework.Infrastructure;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using System.Data;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using Nop.Core.Infrastructure;
using Nop.Data.DataProviders;
using Nop.Services.Stores;
namespace MelveVo.Plugin.Misc.SocialWidget.Services
{
    /// <summary>
    /// SocialWidgetRec service
    /// </summary>
    public class SocialWidgetService : ISocialWidgetService
    {
        #region Fields

        private readonly Nop.Core.Data.IRepository<SocialWidgetRec> _socialWidgetRecRepository;
        private readonly IEventPublisher _eventPublisher;
        private readonly IStaticCacheManager _cacheManagerstatic;
        private readonly IStoreContext _storeContext = null;
        private readonly IDbContext _dbContext = null;
        private readonly SocialWidgetObjectContext _objectContext;
        private readonly SocialWidgetSettings _socialWidgetSettings;
        /// <summary>
        /// Copied from settings at construction, so a later settings change does not affect an
        /// existing service instance.
        /// </summary>
        private bool debugtofiles;
        /// <summary>
        /// Built with the same flag, so it also writes only when debugging is on.
        /// </summary>
        private readonly AllaVex _log;

        #endregion

        #region Ctor
        public SocialWidgetService(
            Nop.Core.Data.IRepository<SocialWidgetRec> socialWidgetRecmaprepository,
            IEventPublisher eventPublisher,
            IStaticCacheManager cacheManagerStatic,
            IStoreContext storeContext,
            IDbContext dbContext,
            ISettingService settingService,
            SocialWidgetSettings socialwidgetsettings,
            SocialWidgetObjectContext socialWidgetObjectContext,
            MelveVo.Plugin.Misc.SocialWidget.Logger.TestDataPlugin vsn
        )
        {
            this._socialWidgetRecRepository = socialWidgetRecmaprepository;
            this._cacheManagerstatic = cacheManagerStatic;
            this._eventPublisher = eventPublisher;
            this._storeContext = storeContext;
            this._dbContext = dbContext;
            this._objectContext = (SocialWidgetObjectContext)socialWidgetObjectContext;
            this._socialWidgetSettings = socialwidgetsettings;
            debugtofiles = _socialWidgetSettings.showDebugInfo;
            _log = new AllaVex(debugtofiles);
        }
        #endregion
        //write debug message to the log file
        void DebugMsg(string message)
        {
            if (debugtofiles)
                _log.LogMessage(message);
        }

        /// <summary>
        /// The records shown in the current store, for providers other than SQL Server
        /// </summary>
        private IEnumerable<SocialWidgetRec> VisibleRecords()
        {
            // The whole table is loaded into memory first. The filter keeps records not limited to
            // stores, plus those whose mapped stores include the current store. That filter runs
            // only when the caller enumerates the result.
            var storeMappingService = EngineContext.Current.Resolve<IStoreMappingService>();
            return _socialWidgetRecRepository.Table.ToList()
                .Where(r => !r.LimitedToStores || storeMappingService.GetStoresIdsWithAccess(r).Contains(_storeContext.CurrentStore.Id));
        }

        #region Methods
        /// <summary>
        /// Gets all SocialWidgetRecs
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>SocialWidgetRec collection</returns>
        public virtual IPagedList<SocialWidgetRec> GetAllSocialWidgetRecs(int pageIndex = 0, int pageSize = Int32.MaxValue - 1)
        {
            // An explicit int.MaxValue is lowered to the same value as the parameter's default.
            if ((pageSize == int.MaxValue))
                pageSize = int.MaxValue - 1;
            // Highest ids come first, so the first page holds the most recently inserted records.
            var query = from p in _socialWidgetRecRepository.Table
                        orderby p.Id descending
                        select p;
            // The whole ordered table is materialised, and PagedList then takes the requested
            // page. For example, pageIndex 1 with pageSize 10 gives the 11th to 20th records in
            // that order.
            return new PagedList<SocialWidgetRec>(query.ToList(), pageIndex, pageSize);
        }
        /// <summary>
        /// Inserts a SocialWidgetRec
        /// </summary>
        /// <param name="socialWidgetRec">SocialWidgetRec</param>
        public virtual void InsertSocialWidgetRec(SocialWidgetRec socialWidgetRec)
        {
            if (socialWidgetRec == null)
                throw new ArgumentNullException("socialWidgetRec");

            // The repository write happens first, then the cache is cleared under the plugin
            // prefix, and only then is the event published; update and delete follow the same
            // order.
            _socialWidgetRecRepository.Insert(socialWidgetRec);

            //cache
            _cacheManagerstatic.RemoveByPrefix(SocialWidgetCacheEventConsumer.INW_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(socialWidgetRec);
        }
        /// <summary>
        /// Gets a SocialWidgetRec 
        /// </summary>
        /// <param name="socialWidgetRecId">SocialWidgetRec identifier</param>
        /// <returns>SocialWidgetRec</returns>
        public virtual SocialWidgetRec GetSocialWidgetRecById(int socialWidgetRecId)
        {
            // Id 0 returns null without calling the repository; any other id, including a negative
            // one, is passed through.
            if (socialWidgetRecId == 0)
                return null;

            return _socialWidgetRecRepository.GetById(socialWidgetRecId);
        }
        /// <summary>
        /// Updates the SocialWidgetRec
        /// </summary>
        /// <param name="socialWidgetRec">SocialWidgetRec</param>
        public virtual void UpdateSocialWidgetRec(SocialWidgetRec socialWidgetRec)
        {
            if (socialWidgetRec == null)
                throw new ArgumentNullException("socialWidgetRec");

            _socialWidgetRecRepository.Update(socialWidgetRec);

            //cache
            _cacheManagerstatic.RemoveByPrefix(SocialWidgetCacheEventConsumer.INW_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityUpdated(socialWidgetRec);
        }
        /// <summary>
        /// Deletes a SocialWidgetRec
        /// </summary>
        /// <param name="socialWidgetRec">SocialWidgetRec</param>
        public virtual void DeleteSocialWidgetRec(SocialWidgetRec socialWidgetRec)
        {
            if (socialWidgetRec == null)
                throw new ArgumentNullException("socialWidgetRec");

            _socialWidgetRecRepository.Delete(socialWidgetRec);

            //cache
            _cacheManagerstatic.RemoveByPrefix(SocialWidgetCacheEventConsumer.INW_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(socialWidgetRec);
        }

        

        public IList<string> GetAllWidgets()
        {
            // The key carries the current store id, so each store caches its own zone list; the
            // factory below runs only on a cache miss.
            string key = string.Format(SocialWidgetCacheEventConsumer.INW_ALL_WIDGETS_KEY, _storeContext.CurrentStore.Id);

            return _cacheManagerstatic.Get(key, () =>
            {
                List<string> result = new List<string>();


                // SQL Server gets a raw GROUP BY query; every other provider falls back to the
                // in-memory filter.
                if (EngineContext.Current.Resolve<INopDataProvider>() is MsSqlNopDataProvider)
                {
                    var _ctx = (DbContext)_dbContext;
                    var conn = _ctx.Database.GetDbConnection();

                    // True only when this method has to open the connection itself, so the finally
                    // block closes only a connection it opened and leaves an already open one as
                    // it was.
                    bool _connOpen = conn.State == ConnectionState.Closed;

                    try
                    {
                        if (_connOpen)
                            conn.Open();

                        using (DbCommand command = _ctx.Database.GetDbConnection().CreateCommand())
                        {
                            // GROUP BY returns each zone once. Unlike VisibleRecords, this filters
                            // on the record's store_id column rather than on store mappings. The
                            // store id is bound as a parameter.
                            command.CommandText = "Select widgetzone " +
                                                    "from [dbo].[MelveVo_SocialWidget_Rec] where store_id = @storeId Group by widgetzone";
                            command.CommandType = CommandType.Text;

                            DbParameter storeIdParameter = command.CreateParameter();
                            storeIdParameter.ParameterName = "@storeId";
                            storeIdParameter.Value = _storeContext.CurrentStore.Id;
                            command.Parameters.Add(storeIdParameter);

                            using (DbDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    string w = "";
                                    // NULL and whitespace-only zone names are skipped.
                                    if (!(dataReader["widgetzone"] is DBNull))
                                    {
                                        w = dataReader["widgetzone"].ToString();
                                    }

                                    if (!string.IsNullOrWhiteSpace(w))
                                    {
                                        result.Add(w);
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure throws away partial results and returns an empty list. The
                        // default zone is then not added, and the empty list is what gets cached
                        // for this store.
                        result = new List<string>();

                        DebugMsg("Widget Discovery Exception:" + ex.Message);
                    }
                    finally
                    {
                        if (_connOpen)
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                    }
                }
                else
                    result = VisibleRecords().Select(r => r.Widget).Where(w => !string.IsNullOrWhiteSpace(w)).Distinct().ToList();

                // The default-zone key, and the body-end zone when Twitter or LinkedIn is enabled,
                // are added only when at least one record zone was found. For example, records in
                // zones A and B with Twitter on give A, B, the default key, then
                // body_end_html_tag_before.
                if (result.Any())
                {
                    result.Add(SocialWidgetCacheEventConsumer.INW_ALL_WIDGETS_DEFAULT_KEY);
                    //Twitter or LinkedIn
                    if (_socialWidgetSettings.Twitter_Enable || _socialWidgetSettings.LinkedIn_Enable)

                        result.Add("body_end_html_tag_before");
                }


                // The head zone is added whether or not any records exist, so a store with no
                // widget records still gets this one zone.
                if (_socialWidgetSettings.EnableOpenGraphMetaTags)
                {
                    result.Add(PublicWidgetZones.HeadHtmlTag);
                }

                // Logs the count, then one zone per line.
                if (debugtofiles)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Count:" + result.Count().ToString());
                    foreach (string s in result)
                        sb.AppendLine(s);


                    DebugMsg(sb.ToString());
                }
                return result;
            });
        }
        /// <summary>
        /// Gets SocialWidgets for a widget zone
        /// </summary>
        /// <param name="widgetZone">Widget zone name</param>
        /// <returns>SocialWidgetRec collection</returns>
        public IList<SocialWidgetRec> GetSocialWidgetByWidgetName(string widgetZone)
        {
            // The key combines store id and zone name, so each pair is cached separately.
            string key = string.Format(SocialWidgetCacheEventConsumer.INW_BY_WIDGETNAME_KEY, _storeContext.CurrentStore.Id, widgetZone);
            return _cacheManagerstatic.Get(key, () =>
            {

                IList<SocialWidgetRec> result;
                // Providers other than SQL Server return here with the in-memory store-mapping
                // filter; the == match on the zone name is case-sensitive.
                if (!(EngineContext.Current.Resolve<INopDataProvider>() is MsSqlNopDataProvider))
                    return VisibleRecords().Where(r => r.Widget == widgetZone).ToList();
                try
                {
                    // Single quotes are doubled so they are read as literal quote characters
                    // inside the SQL string literal; for example, a'b becomes a''b. A null zone
                    // becomes an empty string.
                    string safeWidgetZone = (widgetZone ?? string.Empty).Replace("'", "''");
                    // The store id is an int formatted straight into the statement, and select *
                    // rows are mapped onto SocialWidgetRec by the object context.
                    result = _objectContext.EntityFromSql<SocialWidgetRec>("select * from dbo.MelveVo_SocialWidget_Rec where widgetzone='" + safeWidgetZone + "' and store_id = " + string.Format("{0}", _storeContext.CurrentStore.Id)).ToList();
                }
                catch (Exception ex)
                {
                    // On error an empty list is returned and cached under this store and zone key,
                    // and the message goes to the debug log.
                    result = new List<SocialWidgetRec>();
                    DebugMsg("Widget Eval Error:" + ex.Message);
                }
                return result;
            });

        }

        #endregion

    }

}
