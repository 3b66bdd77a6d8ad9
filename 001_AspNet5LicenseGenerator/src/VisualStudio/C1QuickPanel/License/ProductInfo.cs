/*
 * Holds one product's detected license result: its name, key field, license GUID, status and
 * runtime key.
 */
using System;

namespace AspNet5LicenseGenerator.License
{
	internal class ProductInfo
	{
		internal string Guid { get; set; }
		internal string Name { get; set; }
		internal string KeyFieldName { get; set; }
		internal ProductStatus Status { get; set; }
		internal string RuntimeKey { get; set; }
	}
}
