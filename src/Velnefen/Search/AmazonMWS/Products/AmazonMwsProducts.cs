/*
 * Declares a product-lookup contract in which every operation takes a single request object and
 * returns its own response type, so callers build a request, call one method and read the reply.
 * Most lookups come in ASIN and SKU variants covering lowest offers, competitive pricing, own
 * price and categories, alongside product matching, listing and service status calls.
 */
namespace Velnefen.Search.AmazonMWS.Products
{
    using Velnefen.Search.AmazonMWS.Products.Model;

    public interface AmazonMwsProducts
    {
        GetMatchingProductResponse GetMatchingProduct(GetMatchingProductRequest request);
        GetLowestOfferListingsForASINResponse GetLowestOfferListingsForASIN(GetLowestOfferListingsForASINRequest request);
        GetServiceStatusResponse GetServiceStatus(GetServiceStatusRequest request);
        GetMatchingProductForIdResponse GetMatchingProductForId(GetMatchingProductForIdRequest request);
        GetMyPriceForSKUResponse GetMyPriceForSKU(GetMyPriceForSKURequest request);
        ListMatchingProductsResponse ListMatchingProducts(ListMatchingProductsRequest request);
        GetCompetitivePricingForSKUResponse GetCompetitivePricingForSKU(GetCompetitivePricingForSKURequest request);
        GetCompetitivePricingForASINResponse GetCompetitivePricingForASIN(GetCompetitivePricingForASINRequest request);
        GetProductCategoriesForSKUResponse GetProductCategoriesForSKU(GetProductCategoriesForSKURequest request);
        GetMyPriceForASINResponse GetMyPriceForASIN(GetMyPriceForASINRequest request);
        GetLowestOfferListingsForSKUResponse GetLowestOfferListingsForSKU(GetLowestOfferListingsForSKURequest request);
        GetProductCategoriesForASINResponse GetProductCategoriesForASIN(GetProductCategoriesForASINRequest request);
    }
}
