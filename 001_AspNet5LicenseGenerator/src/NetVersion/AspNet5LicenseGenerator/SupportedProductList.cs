using System;
using System.Collections.Generic;

namespace AspNet5LicenseGenerator
{
    /// <summary>
    /// Store product names, and these names are available for a quick search.
    /// For Each product, it has several different product code
    /// </summary>
    internal static class SupportedProductList
    {
        #region Product Name
        /// <summary>
        /// These names are the dictionary keys and must match AllProductsName exactly, including
        /// case.
        /// </summary>
        private const string PRODUCTNAME_WEB_MVC = "C1.Web.Mvc";
        private const string PRODUCTNAME_WEB_MVC_FINANCE = "C1.Web.Mvc.Finance";
        private const string PRODUCTNAME_WEB_API = "C1.Web.Api";
        #endregion Product Name

        #region Product Code
        #region ProductCode for standard product
        /// <summary>
        /// ProductCode SU
        /// </summary>
        private const string PRODUCTCODE_SU_GUID = "757CCC59-F365-4325-A676-0674C656B7A2";
        /// <summary>
        /// ProductCode SE
        /// </summary>
        private const string PRODUCTCODE_SE_GUID = "724e8a91-af12-4a3b-9aeb-ef89612e692e";
        /// <summary>
        /// ProductCode S9
        /// </summary>
        private const string PRODUCTCODE_S9_GUID = "08f7d405-7096-4b5f-a288-f749b8c83e6a";
        /// <summary>
        /// ProductCode AH
        /// </summary>
        private const string PRODUCTCODE_AH_GUID = "01667B7D-83D9-47D9-A4E0-E54FB46CA797"; 
        /// <summary>
        /// ProductCode AI
        /// </summary>
        private const string PRODUCTCODE_AI_GUID = "6EF7D8DF-7ACD-437F-A2BE-57AD58C06465";
        /// <summary>
        /// ProductCode WA
        /// </summary>
        private const string PRODUCTCODE_WA_GUID = "CF660750-567F-4EEA-9040-439FF9CD541F";
        #endregion ProductCode for standard product

        #region ProductCode for Web
        /// <summary>
        /// ProductCode WE
        /// </summary>
        private const string PRODUCTCODE_WE_GUID = "76C1067A-7622-4C7A-B8E9-67BFCB9A1BE8";
        #endregion ProductCode for Web
        #endregion Product Code

        /// <summary>
        /// Dictionary&lt;string, List&lt;Guid&gt;&gt;
        /// string: product name
        /// List&lt;Guid&gt;:all produc code, which can bind product
        /// </summary>
        private static Dictionary<string, List<Guid>> _allProductsInfo;

        /// <summary>
        /// The getter hands out this same list, so any change a caller makes is visible to all
        /// callers.
        /// </summary>
        private static List<string> _allProductsName = new List<string>() {
            PRODUCTNAME_WEB_MVC, PRODUCTNAME_WEB_MVC_FINANCE,
            PRODUCTNAME_WEB_API
        };

        /// <summary>
        /// Get All Available Product Name
        /// </summary>
        internal static List<string> AllProductsName 
        {
            get { return _allProductsName; }
        }

        /// <summary>
        /// Get Specific Product product code
        /// </summary>
        /// <param name="productName">productName</param>
        internal static List<Guid> GetProductsInfo(string productName)
        {
            // Lookup is case-sensitive, since the dictionary uses the default string comparer. An
            // unknown name returns null, so callers must check for it. A null name throws
            // ArgumentNullException from ContainsKey.
            if (AllProductsInfo.ContainsKey(productName))
            {
                // The same list instance is returned on every call, so any change a caller makes
                // is seen by every later lookup.
                return AllProductsInfo[productName];
            }

            return null;
        }

        /// <summary>
        /// Get all products with their product codes
        /// </summary>
        private static Dictionary<string, List<Guid>> AllProductsInfo
        {
            get
            {
                // The dictionary is built on first use only. Later calls reuse the same dictionary
                // and lists.
                if (_allProductsInfo == null)
                {
                    _allProductsInfo = new Dictionary<string, List<Guid>>();
                    // Each product getter runs once here and builds a new list, so no two products
                    // share a list instance.
                    _allProductsInfo.Add(PRODUCTNAME_WEB_MVC, GetC1WebMvcProductInfo);
                    _allProductsInfo.Add(PRODUCTNAME_WEB_MVC_FINANCE, GetC1WebMvcFinanceProductInfo);                    
                    _allProductsInfo.Add(PRODUCTNAME_WEB_API, GetC1WebAPIProductInfo);
                }

                return _allProductsInfo;
            }
        }

        /// <summary>
        /// Get All Bind ProductCode for product C1.Web.Mvc
        /// </summary>
        /// <returns>List</returns>
        private static List<Guid> GetC1WebMvcProductInfo
        {
            get 
            {
                List<Guid> c1WebMvc = new List<Guid>();
                // Guid.Parse accepts upper- or lower-case hex, so the mixed casing of the
                // constants parses fine. A malformed constant throws FormatException here.
                c1WebMvc.Add(Guid.Parse(PRODUCTCODE_SU_GUID));
                c1WebMvc.Add(Guid.Parse(PRODUCTCODE_SE_GUID));
                c1WebMvc.Add(Guid.Parse(PRODUCTCODE_S9_GUID));
                c1WebMvc.Add(Guid.Parse(PRODUCTCODE_AH_GUID));
                return c1WebMvc; 
            }
        }

        /// <summary>
        /// Get All Bind ProductCode for product C1.Web.Mvc.Finance
        /// </summary>
        /// <returns>List</returns>
        private static List<Guid> GetC1WebMvcFinanceProductInfo
        {
            get 
            {
                List<Guid> c1WebMvcFinance = new List<Guid>();
                c1WebMvcFinance.Add(Guid.Parse(PRODUCTCODE_SU_GUID));
                c1WebMvcFinance.Add(Guid.Parse(PRODUCTCODE_SE_GUID));
                c1WebMvcFinance.Add(Guid.Parse(PRODUCTCODE_S9_GUID));
                // This list matches C1.Web.Mvc except for the last code: AI instead of AH.
                c1WebMvcFinance.Add(Guid.Parse(PRODUCTCODE_AI_GUID));
                return c1WebMvcFinance; 
            }
        }
        
        /// <summary>
        /// Get All Bind ProductCode for product C1.Web.Api
        /// </summary>
        /// <returns>List</returns>
        private static List<Guid> GetC1WebAPIProductInfo
        {
            get 
            {
                List<Guid> c1WebAPI = new List<Guid>();
                // C1.Web.Api shares only SU and SE with the Mvc products. It has no S9 and adds WA
                // and WE.
                c1WebAPI.Add(Guid.Parse(PRODUCTCODE_SU_GUID));
                c1WebAPI.Add(Guid.Parse(PRODUCTCODE_SE_GUID));
                c1WebAPI.Add(Guid.Parse(PRODUCTCODE_WA_GUID));
                c1WebAPI.Add(Guid.Parse(PRODUCTCODE_WE_GUID));
                return c1WebAPI; 
            }
        }
    }
}
