/*
 * Carries a category selection change to OnSelectedChanged listeners: the chosen category's URL
 * and a flag for whether the brand changed.
 */
using System;


namespace Velnefen.Search
{
    public class BrandCategoryChangedEventArg:EventArgs
    {
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public bool BrandChanged
        {
            get { return brandChanged; }
            set { brandChanged = value; }
        }

        private bool brandChanged;

        private string url;
    }
}
