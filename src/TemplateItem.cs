/*
 * Named template entry whose link flag and length limit are assigned after construction.
 */
namespace MelraBex
{
    public class TemplateItem
    {
        public string Name { get; set; }
        public bool DisableLink { get; set; }
        public int MaxLength { get; set; }
        /// <summary>
        /// Only Name is set here; DisableLink starts false and MaxLength starts at 0.
        /// </summary>
        public TemplateItem(string n)
        {
            this.Name = n;
        }
    }
}
