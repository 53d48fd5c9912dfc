using System.Collections.Generic;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Services.Messages;

namespace MelveVo.Plugin.Misc.Articles.Extensions
{
    /// <summary>
    /// Represents a message token extensions
    /// </summary>
    public static class MessageTokenProviderExtensions
    {
        /// <summary>
        /// Add article comment tokens
        /// </summary>
        /// <param name="messageTokenProvider">Message token provider</param>
        /// <param name="tokens">Tokens</param>
        /// <param name="articleComment">Article comment</param>
        public static void AddArticleCommentTokens(this IMessageTokenProvider messageTokenProvider,
            IList<Token> tokens, ArticleComment articleComment)
        {
            tokens.Add(new Token("Comment.ArticleTitle", articleComment.Article.Title));
            //the names the installed comment notification template reads
            tokens.Add(new Token("Article.ArticleID", articleComment.ArticleId));
            tokens.Add(new Token("Article.Title", articleComment.Article.Title));
            tokens.Add(new Token("ArticleComment.CommentText", articleComment.CommentText));
        }
    }
}
