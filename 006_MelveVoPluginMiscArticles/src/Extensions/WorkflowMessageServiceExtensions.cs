/*
 * Builds and queues the notification email for a new article comment, resolving every service
 * through EngineContext instead of constructor injection. SendArticleCommentNotificationMessage
 * first calls EnsureLanguageIsActive to settle the language, then loads the store's
 * comment-notification template, chooses a sender account, collects store, comment and customer
 * tokens, and substitutes them into the localized subject and body. The message is addressed to
 * the chosen account itself, not to the commenter. The result is the queued email id, or 0 when no
 * active template exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Logger;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;

namespace MelveVo.Plugin.Misc.Articles.Extensions
{
    /// <summary>
    /// Represents a workflow message service extensions
    /// </summary>
    public static class WorkflowMessageServiceExtensions
    {
        /// <summary>
        /// Send article comment notification message
        /// </summary>
        /// <param name="workflowMessageService">Workflow message service</param>
        /// <param name="articleComment">Article comment</param>
        /// <param name="languageId">Message language identifier</param>
        /// <returns>Queued email identifier</returns>
        public static int SendArticleCommentNotificationMessage(this IWorkflowMessageService workflowMessageService,
            ArticleComment articleComment, int languageId)
        {
            // A null comment throws at once, because later steps read its ArticleId, CustomerId
            // and Article.
            if (articleComment == null)
                throw new ArgumentNullException(nameof(articleComment));

            var store = EngineContext.Current.Resolve<IStoreContext>().CurrentStore;
            // The language id is swapped for a usable one before any localized template field is
            // read, since every later GetLocalized call depends on it.
            languageId = workflowMessageService.EnsureLanguageIsActive(languageId, store.Id);

            var messageTemplate = EngineContext.Current.Resolve<IMessageTemplateService>()
                .GetMessageTemplatesByName(MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION, store.Id).FirstOrDefault();
            // Only the first template with this system name for the store is used; a missing or
            // inactive one queues nothing and returns 0.
            if (messageTemplate == null || !messageTemplate.IsActive) return 0;

            //email account
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // The sender account can differ per language, because the account id is itself a
            // localized template field.
            var emailAccountId = localizationService.GetLocalized(messageTemplate, mt => mt.EmailAccountId, languageId);
            var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
            var emailAccount = emailAccountService.GetEmailAccountById(emailAccountId);
            // Fallback order for the sender is the template's account, then the default account
            // from EmailAccountSettings, then the first account in the list.
            if (emailAccount == null)
            {
                var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
                emailAccount = emailAccountService.GetEmailAccountById(emailAccountSettings.DefaultEmailAccountId);
            }
            if (emailAccount == null)
                emailAccount = emailAccountService.GetAllEmailAccounts().FirstOrDefault();

            //tokens
            var commonTokens = new List<Token>();
            var messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
            messageTokenProvider.AddStoreTokens(commonTokens, store, emailAccount);
            messageTokenProvider.AddArticleCommentTokens(commonTokens, articleComment);
            // Customer tokens are added only when the comment's CustomerId still resolves to a
            // customer.
            var customer = EngineContext.Current.Resolve<ICustomerService>().GetCustomerById(articleComment.CustomerId);
            if (customer != null)
                messageTokenProvider.AddCustomerTokens(commonTokens, customer);

            // Publishing after all tokens are collected and before replacement lets event
            // consumers add or change tokens that reach the subject and body.
            EngineContext.Current.Resolve<IEventPublisher>().MessageTokensAdded(messageTemplate, commonTokens);

            // Both recipient fields come from the sender account, so the notice goes to that
            // account's own address.
            var toEmail = emailAccount.Email;
            var toName = emailAccount.DisplayName;
            // Bcc, subject and body all use the language settled above; CC is always left empty.
            var notifyBcc = localizationService.GetLocalized(messageTemplate, mt => mt.BccEmailAddresses, languageId);
            var notifySubject = localizationService.GetLocalized(messageTemplate, mt => mt.Subject, languageId);
            var notifyBody = localizationService.GetLocalized(messageTemplate, mt => mt.Body, languageId);

            // When the resolved TestDataPlugin reports IsRegisted as false, a fixed footer line is
            // appended to the body before token replacement.
            if (!EngineContext.Current.Resolve<TestDataPlugin>().IsRegisted)
                notifyBody += Environment.NewLine + "-- Create By Nop.Plugin.Misc.Articles";

            var tokenizer = EngineContext.Current.Resolve<ITokenizer>();
            // The third argument is false for the subject and true for the body, so token values
            // are HTML-encoded only in the body.
            var subject = tokenizer.Replace(notifySubject, commonTokens, false);
            var body = tokenizer.Replace(notifyBody, commonTokens, true);

            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.Low,
                From = emailAccount.Email,
                FromName = emailAccount.DisplayName,
                To = toEmail,
                ToName = toName,
                CC = string.Empty,
                Bcc = notifyBcc,
                Subject = subject,
                Body = body,
                AttachmentFilePath = null,
                AttachmentFileName = null,
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = emailAccount.Id
            };

            // The Id returned below is read from the email after insertion.
            EngineContext.Current.Resolve<IQueuedEmailService>().InsertQueuedEmail(email);
            return email.Id;
        }

        /// <summary>
        /// Ensure language is active
        /// </summary>
        /// <param name="workflowMessageService">Workflow message service</param>
        /// <param name="languageId">Language identifier</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>Language identifier</returns>
        public static int EnsureLanguageIsActive(this IWorkflowMessageService workflowMessageService, int languageId, int storeId)
        {
            var languageService = EngineContext.Current.Resolve<ILanguageService>();

            //load language by specified ID
            var language = languageService.GetLanguageById(languageId);

            // Example: an unpublished language 7 falls back to the store's first language; if that
            // is missing or unpublished too, the first language of any store is taken.
            if (language == null || !language.Published)
            {
                //load any language from the specified store
                language = languageService.GetAllLanguages(storeId: storeId).FirstOrDefault();
            }

            if (language == null || !language.Published)
            {
                //load any language
                language = languageService.GetAllLanguages().FirstOrDefault();
            }

            // The last fallback is not checked for Published, so only an empty language list
            // throws.
            if (language == null)
                throw new Exception("No active language could be loaded");

            return language.Id;
        }
    }
}
