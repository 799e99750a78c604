/*
 * Declares the search layer's shared types: identifier, condition and stock enums, contracts for
 * providers, records and search engines, and a country list. ISearch takes Condition objects
 * through Do or DoAsync, reports through OnProgressChanged and Status, and returns Record lists;
 * IRecord holds a product's identifiers keyed by Code and a ShopList of Provider offers. Because
 * ISearch extends IXmlSerializable, XmlSerializer can write an engine to XML and read it back.
 */
using System;
using System.Collections.Generic;
using MiroLix.Net;
using System.Xml.Serialization;

namespace MiroLix.Search
{
    /// <summary>
    /// Key type for IRecord.ID, so one record can hold several identifiers at once, such as an ASIN
    /// and an EAN.
    /// </summary>
    public enum Code
    {
        ASIN,
        ISBN,
        EAN,
        UPC,
        OTHER
    }

    public enum CondStatus
    {
        CondASin,
        CondCategory,
        CondKeys,
        CondJan
    }

    public enum StockStatus
    {
        InStock,
        Few,
        OutofStock
    }

    public interface IProvider
    {
        ISearch Engine { get; }
        string ID { get; }
        string Name { get; }
        string Uri { get; }
        string Price { get; }
        string Shipping { get; }
        string Condition { get; }
    }

    internal interface IRecord
    {
        ISearch Engine { get; }
        IDictionary<Code, string> ID { get; }
        string Name { get; }
        string Price { get; }
        string Uri { get; }
        string AssociatedUri { get; }
        string Description { get; }
        string Weight { get; }
        string Category { get; }
        List<string> ImageLinks { get; }
        List<Provider> ShopList { get; }
        ProviderSummary Summary { get; }
        /// <summary>
        /// A relative localPath resolves against the current working directory, so calls that omit
        /// it all target the same ./test.jpg.
        /// </summary>
        bool GetImage(string url, string localPath = "./test.jpg");
        void StockShopInfo(string uri, string refererS);
        bool GetBrief(HtmlNode node);
        bool GetBrief(System.Xml.XmlNode node);
        bool GetDetails(System.Uri uri);
        bool RefreshDetails();
        /// <summary>
        /// Returns extra details through an out dictionary, so implementations must assign it on
        /// every return path, failures included.
        /// </summary>
        bool GetExtendedInfo(out IDictionary<string, string> reference);
    }

    public interface ISearch : IXmlSerializable
    {
        event EventHandler OnProgressChanged;
        void Stop();
        bool LoadCategory();
        bool LoadFeaturedCategory(Condition cond);
        List<Record> TopX(List<string> keywords, int X);
        List<Record> Do(Condition cond);
        int ConditionLimitedValue(string condition);
        int Do(Condition cond, ref List<string> pages);
        List<Record> Scrap(SiteCategory categories);
        bool DoAsync(Condition cond);
        int GetResultNum(object obj);
        bool GetProductDetails(ref Record prod);
        string Xml { get; }
        string Encoding { get; }
        SearchStatus Status { get; }
        SiteCategories SubCategories { get; }
        SiteCategories Division(Provider provider, Action<double> report);
        SiteCategories Division(string url, Action<double> report);
        string GetSearchingUrl(string keywords);
        string Host { get; }
        SiteCategories MainCategories { get; }
        SiteCategories FeaturedCategories { get; }
        List<string> RecordColumn { get; }
        string Site { get; }
        Nation Area { get; }
    }

    /// <summary>
    /// Values start at 1000 and count up by one, so Australia is 1001 and Global is 1039; inserting
    /// a member shifts every later value.
    /// </summary>
    public enum Nation
    {
        Argentina = 1000,
        Australia,
        Austria,
        Belgium,
        Brazil,
        Canada,
        China,
        CzechRepublic,
        Denmark,
        Finland,
        France,
        Germany,
        Greece,
        HongKong,
        Hungary,
        India,
        Ireland,
        Italy,
        Japan,
        Korea,
        Malaysia,
        Mexico,
        Netherlands,
        NewZealand,
        Norway,
        Philippines,
        Poland,
        Portugal,
        Russia,
        Singapore,
        Spain,
        Sweden,
        Switzerland,
        Taiwan,
        Thailand,
        Turkey,
        UnitedKingdom,
        UnitedStates,
        Vietnam,
        Global,
    }
}
