/*
 * Fixed catalogue of the supported web assemblies, exposed through the read-only All dictionary
 * keyed by assembly name. Each entry holds the key field name written into Startup.cs, a namespace
 * plus ".LicenseManager.Key", and a list of product code GUIDs. The Su and Se GUIDs appear in all
 * four entries and others in two or one, so one code can be listed for several assemblies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AspNet5LicenseGenerator.Helper
{
    internal class Product
    {
        private const string MvcName = "C1.Web.Mvc";
        private const string MvcFinanceName = "C1.Web.Mvc.Finance";
        private const string MvcFlexSheetName = "C1.Web.Mvc.FlexSheet";
        private const string MvcFlexSheetNamespace = "C1.Web.Mvc.Sheet";

        /// <summary>
        /// Each string must be a valid GUID, or new Guid throws during type initialization and the
        /// whole type becomes unusable.
        /// </summary>
        private const string MvcProductCodeSuGuid = "757CCC59-F365-4325-A676-0674C656B7A2";
        private const string MvcProductCodeSeGuid = "724e8a91-af12-4a3b-9aeb-ef89612e692e";
        private const string MvcProductCodeS9Guid = "08f7d405-7096-4b5f-a288-f749b8c83e6a";
        private const string MvcProductCodeAhGuid = "01667B7D-83D9-47D9-A4E0-E54FB46CA797";

        private const string MvcProductCodeAiGuid = "6EF7D8DF-7ACD-437F-A2BE-57AD58C06465";

        private const string WebApiName = "C1.Web.Api";
        private const string WebApiProductCodeWaGuid = "CF660750-567F-4EEA-9040-439FF9CD541F";
        private const string WebApiProductCodeWeGuid = "76C1067A-7622-4C7A-B8E9-67BFCB9A1BE8";

        private const string KeyFieldSuffix = ".LicenseManager.Key";

        private static readonly Product Mvc = new Product(
                                                assemblyName: MvcName,
                                                productCodeGuids: new string[] { 
                                                        MvcProductCodeSuGuid, 
                                                        MvcProductCodeSeGuid, 
                                                        MvcProductCodeS9Guid, 
                                                        MvcProductCodeAhGuid }
                                            );
        private static readonly Product MvcFinance = new Product(
                                                assemblyName: MvcFinanceName,
                                                productCodeGuids: new string[] { 
                                                        MvcProductCodeSuGuid, 
                                                        MvcProductCodeSeGuid, 
                                                        MvcProductCodeAiGuid }
                                            );
        /// <summary>
        /// The key field uses a namespace different from the assembly name, giving
        /// C1.Web.Mvc.Sheet.LicenseManager.Key.
        /// </summary>
        private static readonly Product MvcFlexSheet = new Product(
                                                assemblyName: MvcFlexSheetName,
                                                keyFieldNamespace: MvcFlexSheetNamespace,
                                                productCodeGuids: new string[] { 
                                                        MvcProductCodeSuGuid, 
                                                        MvcProductCodeSeGuid }
                                            );
        private static readonly Product WebApi = new Product(
                                                assemblyName: WebApiName,
                                                productCodeGuids: new string[] { 
                                                        MvcProductCodeSuGuid, 
                                                        MvcProductCodeSeGuid, 
                                                        WebApiProductCodeWaGuid, 
                                                        WebApiProductCodeWeGuid }
                                            );

        /// <summary>
        /// Static initializers run in declaration order, so this must stay after the four entries
        /// or it would hold nulls; a repeated assembly name would throw during initialization. The
        /// read-only wrapper makes any Add or set throw NotSupportedException.
        /// </summary>
        public static readonly IDictionary<string, Product> All = new ReadOnlyDictionary<string, Product>(
            new Dictionary<string, Product> { 
                    { Mvc.AssemblyName, Mvc }, 
                    { MvcFinance.AssemblyName, MvcFinance }, 
                    { MvcFlexSheet.AssemblyName, MvcFlexSheet }, 
                    { WebApi.AssemblyName, WebApi }
                }
            );

        /// <summary>
        /// C1.Web.Api with its own name as namespace gets KeyFieldName
        /// C1.Web.Api.LicenseManager.Key. The GUID strings are parsed once here and kept as a
        /// read-only list.
        /// </summary>
        public Product(string assemblyName, string keyFieldNamespace, IEnumerable<string> productCodeGuids)
        {
            this.AssemblyName = assemblyName;
            this.KeyFieldName = keyFieldNamespace + KeyFieldSuffix;
            this.ProductCodeGuids = productCodeGuids.Select(p => new Guid(p)).ToList().AsReadOnly();
        }

        /// <summary>
        /// Uses the assembly name as the key field namespace.
        /// </summary>
        public Product(string assemblyName, IEnumerable<string> productCodeGuids) :
            this(assemblyName, assemblyName, productCodeGuids)
        {
        }

        public string AssemblyName { get; private set; }

        public string KeyFieldName { get; private set; }

        public IList<Guid> ProductCodeGuids { get; private set; }
    }
}
