/*
 * Tag cloud model: each tag's font size comes from how far its article count lies from the mean
 * count of all tags in Tags, measured in standard deviations.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleTagListModel : BaseNopModel
    {
        public ArticleTagListModel()
        {
            Tags = new List<ArticleTagModel>();
        }

        /// <summary>
        /// Recomputes mean and deviation over every tag on each call. Example: counts 1, 2, 3 give
        /// mean 2 and deviation about 0.82; a tag with count 3 scores about 1.22, so it gets 120.
        /// </summary>
        public int GetFontSize(ArticleTagModel blogPostTag)
        {
            var steps = new List<double>();
            foreach (var tag in Tags)
            {
                steps.Add(tag.ArticleCount);
            }

            var stdDev = StdDev(steps, out var mean);
            var weight = (double)blogPostTag.ArticleCount;
            return GetFontSize(weight, mean, stdDev);
        }

        protected int GetFontSize(double weight, double mean, double stdDev)
        {
            var betas = weight - mean;
            // When every count is equal the deviation is 0, betas stays 0 and the size is 90.
            if (betas != 0d && stdDev != 0d)
                betas = betas / stdDev;

            if (betas > 2)
                return 150;
            if (betas > 1)
                return 120;
            if (betas > 0.5)
                return 100;
            if (betas > -0.5)
                return 90;
            if (betas > -1)
                return 85;
            if (betas > -2)
                return 80;
            return 75;
        }

        protected double Mean(IEnumerable<double> values)
        {
            var mean = 0.0;
            var count = 0;

            foreach (var x in values)
            {
                mean = mean + x;
                count++;
            }

            return mean / count;
        }

        /// <summary>
        /// Population deviation, dividing by count; with empty Tags both divisions are 0/0, giving
        /// NaN, and every comparison then fails so the size is 75.
        /// </summary>
        protected double StdDev(IEnumerable<double> values, out double mean)
        {
            mean = Mean(values);

            double sum = 0.0;
            int count = 0;

            foreach (var x in values)
            {
                sum += (x - mean) * (x - mean);
                count++;
            }

            return System.Math.Sqrt(sum / count);
        }

        public IList<ArticleTagModel> Tags { get; set; }
    }
}
