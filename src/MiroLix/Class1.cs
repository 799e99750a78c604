/*
 * An empty class with no members; nothing here uses the imported service namespaces.
 */
using MarketplaceWebServiceOrders;
using MarketplaceWebServiceOrders.Model;
using MarketplaceWebServiceProducts;
using MarketplaceWebServiceProducts.Model;
using MarketplaceWebService;
using MarketplaceWebService.Model;

namespace MiroLix {
  namespace Amazon {
    namespace MWS {
      public class Class1 {
      }
    }
  }
}
