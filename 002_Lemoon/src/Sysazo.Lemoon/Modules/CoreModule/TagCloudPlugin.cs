/*
 * Sizes tags for a tag cloud on a logarithmic scale between two configurable font sizes, and
 * rejects settings where the minimum exceeds the maximum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Modules.CoreModule
{
    [Serializable]
    [Author("Sysazo Software")]
    [DefaultValues("IsEnabled", true)]
    [Render(ResourceType = typeof(Resources), Description = "TagCloudPlugin_Description")]
    public class TagCloudPlugin : Plugin, IValidate
    {
        #region Settings

        [Required]
        [Persisted]
        [DefaultValue(12)]
        [Range(1, 36)]
        [Render(ResourceType = typeof(Resources), Weight = 10, Name = "TagCloudPlugin_MinSize_Name", Description = "TagCloudPlugin_MinSize_Description")]
        public int? MinSize { get; set; }

        [Required]
        [Persisted]
        [DefaultValue(36)]
        [Range(1, 36)]
        [Render(ResourceType = typeof(Resources), Weight = 20, Name = "TagCloudPlugin_MaxSize_Name", Description = "TagCloudPlugin_MaxSize_Description")]
        public int? MaxSize { get; set; }

        #endregion

        #region IValidate Members

        public List<ValidationError> AutoValidate()
        {
            var errors = new List<ValidationError>();

            // Null settings fall back to the range limits 1 and 36, and the error is attached to
            // MinSize.
            if ((MinSize ?? 1) > (MaxSize ?? 36))
            {
                errors.Add(new ValidationError("MinSize", string.Format(Core.Properties.Resources.Validation_MinGreaterThanMax, Resources.TagCloudPlugin_MaxSize_Name, Resources.TagCloudPlugin_MinSize_Name)));
            }

            return errors;
        }

        #endregion

        /// <summary>
        /// Weight places the log of a tag's count between the logs of the smallest and largest
        /// counts, and Size maps that onto minSize..maxSize. Example: counts 1 to 100 and a tag
        /// with 10 give weight ln10/ln100 = 0.5 and size 12 + round(24 × 0.5) = 24. Equal counts
        /// give every tag weight 0 and the minimum size.
        /// </summary>
        public IList<Tag> OnGetTopTags(IList<Tag> tags)
        {
            var max = tags.IsNullOrEmpty() ? 0 : tags.Max(x => x.Count);
            var min = tags.IsNullOrEmpty() ? 0 : tags.Min(x => x.Count);
            var minSize = MinSize ?? 12;
            var maxSize = MaxSize ?? 36;

            foreach (var tag in tags)
            {
                tag.Weight = max - min == 0 ? 0 : (Math.Log(tag.Count) - Math.Log(min)) / (Math.Log(max) - Math.Log(min));
                tag.Size = minSize + (int)Math.Round((maxSize - minSize) * tag.Weight);
            }

            return tags;
        }
    }
}
