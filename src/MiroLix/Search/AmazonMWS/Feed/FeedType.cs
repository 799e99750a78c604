/*
 * Translates a readable feed name into the feed type constant used when submitting a feed. The key
 * is fixed by the constructor, and Value looks it up in a per-instance table on each read. It
 * returns an empty string for any name not in the table.
 */
using System.Collections.Generic;

namespace MiroLix.Search.AmazonMWS.Feed
{
    public class FeedType
    {
        /// <summary>
        /// This default is overwritten by the only constructor, so it never reaches Value.
        /// </summary>
        string _key = "ProductFeed";
	    /// <summary>
	    /// Keys use the default case-sensitive comparer, so "productfeed" finds nothing.
	    /// FlatFileListingsFeed and FlatFileVideoLoaderFile map to the same constant, so the
	    /// mapping cannot be reversed uniquely.
	    /// </summary>
	    IDictionary<string, string> _value = new Dictionary<string, string>() {
            {"ProductFeed", "_POST_PRODUCT_DATA_"},
            {"RelationshipsFeed", "_POST_PRODUCT_RELATIONSHIP_DATA_"},
            {"SingleFormatItemFeed", "_POST_ITEM_DATA_"},
            {"ShippingOverrideFeed", "_POST_PRODUCT_OVERRIDES_DATA_"},
            {"ProductImagesFeed", "_POST_PRODUCT_IMAGE_DATA_"},
            {"PricingFeed", "_POST_PRODUCT_PRICING_DATA_"},
            {"InventoryFeed", "_POST_INVENTORY_AVAILABILITY_DATA_"},
            {"OrderAcknowledgementFeed", "_POST_ORDER_ACKNOWLEDGEMENT_DATA_"},
            {"OrderFulfillmentFeed", "_POST_ORDER_FULFILLMENT_DATA_"},
            {"FBAShipmentInjectionFulfillmentFeed", "_POST_FULFILLMENT_ORDER_REQUEST_DATA_"},
            {"FBAShipmentInjectionCancellationFeed", "_POST_FULFILLMENT_ORDER_CANCELLATION_REQUEST_DATA_"},
            {"OrderAdjustmentFeed", "_POST_PAYMENT_ADJUSTMENT_DATA_"},
            {"InvoiceConfirmationFeed", "_POST_INVOICE_CONFIRMATION_DATA_"},
            {"ACES3.0DataFeed", "_POST_STD_ACES_DATA_"},
            {"FlatFileListingsFeed", "_POST_FLAT_FILE_LISTINGS_DATA_"},
            {"FlatFileOrderAcknowledgementFeed", "_POST_FLAT_FILE_ORDER_ACKNOWLEDGEMENT_DATA_"},
            {"FlatFileOrderFulfillmentFeed", "_POST_FLAT_FILE_FULFILLMENT_DATA_"},
            {"FlatFileFBAShipmentInjectionFulfillmentFeed", "_POST_FLAT_FILE_FULFILLMENT_ORDER_REQUEST_DATA_"},
            {"FlatFileFBAShipmentInjectionCancellationFeed", "_POST_FLAT_FILE_FULFILLMENT_ORDER_CANCELLATION_REQUEST_DATA_"},
            {"FBAFlatFileCreateInboundShipmentFeed", "_POST_FLAT_FILE_FBA_CREATE_INBOUND_SHIPMENT_"},
            {"FBAFlatFileUpdateInboundShipmentFeed", "_POST_FLAT_FILE_FBA_UPDATE_INBOUND_SHIPMENT_"},
            {"FBAFlatFileShipmentNotificationFeed", "_POST_FLAT_FILE_FBA_SHIPMENT_NOTIFICATION_FEED_"},
            {"FBAFlatFileCreateRemovalFeed", "_POST_FLAT_FILE_FBA_CREATE_REMOVAL_"},
            {"FlatFileOrderAdjustmentFeed", "_POST_FLAT_FILE_PAYMENT_ADJUSTMENT_DATA_"},
            {"FlatFileInvoiceConfirmationFeed", "_POST_FLAT_FILE_INVOICE_CONFIRMATION_DATA_"},
            {"FlatFileInventoryLoaderFeed", "_POST_FLAT_FILE_INVLOADER_DATA_"},
            {"FlatFileMusicLoaderFile", "_POST_FLAT_FILE_CONVERGENCE_LISTINGS_DATA_"},
            {"FlatFileBookLoaderFile", "_POST_FLAT_FILE_BOOKLOADER_DATA_"},
            {"FlatFileVideoLoaderFile", "_POST_FLAT_FILE_LISTINGS_DATA_"},
            {"FlatFilePriceandQuantityUpdateFile", "_POST_FLAT_FILE_PRICEANDQUANTITYONLY_UPDATE_DATA_"},
            {"ProductAdsFlatFileFeed", "_POST_FLAT_FILE_SHOPZILLA_DATA_"},
            {"UIEEInventoryFile", "_POST_UIEE_BOOKLOADER_DATA_"}            
        };

        public FeedType(string key)
        {
            // A null key makes Value throw, since Dictionary.ContainsKey rejects null.
            _key = key;
        }
        /// <summary>
        /// Example: new FeedType("PricingFeed").Value is "_POST_PRODUCT_PRICING_DATA_", while new
        /// FeedType("Pricing").Value is "".
        /// </summary>
        public string Value { get { return (_value.ContainsKey(_key)) ? _value[_key] : string.Empty; } }
    }


}
