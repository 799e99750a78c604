/*
 * United States storefront scraper that passes Nation.UnitedStates to the base constructor.
 */
namespace MiroLix.Search.Amazon
{
    public class AmazonUS : Amazon
    {
        public AmazonUS()
            : base(Nation.UnitedStates)
        {
		}
	}
}
