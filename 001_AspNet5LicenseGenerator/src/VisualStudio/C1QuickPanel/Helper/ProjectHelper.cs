/*
 * Collects the projects loaded in a Visual Studio solution, builds one license generator per
 * project whose FullName is not empty, and returns the string produced by running a processor over
 * those generators. Each generator is filled by finding project.json and Startup.cs in the
 * project; a project missing either is only marked as not supported. Products are found by
 * matching dependency names, both top-level and per framework, against the known product list.
 * Each product's status and runtime key then come from an installed design-time license or from
 * its evaluation period. Both project sequences are lazy iterators, so no project is read until
 * the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C1;
using C1Licensing;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json.Linq;

namespace AspNet5LicenseGenerator.Helper
{
    using EnvDTE;
    using AspNet5LicenseGenerator.KenGen;
    using C1.Util.Licensing;

    static class ProjectHelper
	{
		internal static string GenerateKey(IVsSolution solution)
		{
			var projects = GetLoadedProjects(solution);
		    var generatorList = CreateGeneratorList(projects);

            Processor keyGen = Processor.Create(generatorList);
			return keyGen.Run();
		}

		static IEnumerable<IVsProject> GetLoadedProjects(IVsSolution solution)
		{
            IEnumHierarchies hierarchyEnum;
            Guid guid = Guid.Empty;
            // Requests only projects loaded in the solution, passing an empty type GUID with no
            // type-matching flag.
            solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref guid, out hierarchyEnum);

            IVsHierarchy[] hierarchy = new IVsHierarchy[1];
            uint fetched;
            hierarchyEnum.Reset();
            // Fetches one hierarchy at a time into a single-slot array and stops once Next returns
            // anything other than S_OK or fetches nothing.
            while (hierarchyEnum.Next(1, hierarchy, out fetched) == VSConstants.S_OK && fetched == 1)
			{
				yield return (IVsProject)hierarchy[0];
			}
		}

	    static IEnumerable<LicenseGenerator> CreateGeneratorList(IEnumerable<IVsProject> projects)
	    {

            foreach (var vsProject in projects)
	        {
                object extObject;
                ((IVsHierarchy)vsProject).GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject);

                EnvDTE.Project project = extObject as Project;

	            // Projects whose FullName is an empty string produce no generator.
	            if (project.FullName != "")
	            {
                    yield return CreateGenerator(project);
                }
              
            }
        }

        private static LicenseGenerator CreateGenerator(Project prj)

		{
			LicenseGenerator result = new LicenseGenerator(prj);

            ProjectItem projectJsonFile;
            ProjectItem startUpFile;

            // Item throws when a name is absent, so the catch turns a missing file into nulls for
            // both items.
            try
		    {
                projectJsonFile = prj.ProjectItems.Item("project.json");
                startUpFile = prj.ProjectItems.Item("Startup.cs");
            }
		    catch (Exception)
		    {

		        projectJsonFile = null;
                startUpFile = null;
            }


            // The project counts as supported only when both files exist; project.json is then
            // read from disk and scanned for products, and the Startup.cs path is recorded.
            if (projectJsonFile != null && startUpFile != null)

            {
				string projectJsonFilePath = projectJsonFile.Properties.Item("FullPath").Value.ToString();
                string projectJsonContent = File.ReadAllText(projectJsonFilePath);
                List<License.ProductInfo> productList = FindC1Product(projectJsonContent);

				result.Products.AddRange(productList);

				result.StartupFilePath = startUpFile.Properties.Item("FullPath").Value.ToString(); 
				result.IsVB = false;
				result.NotSupport = false;

				return result;
			}
			else
			{
				// for vb. no code file/ project.json file.

				result.NotSupport = true;
				return result;
			}
		}

		/// <summary>
		/// Scans the top-level dependencies object and each framework's dependencies object,
		/// sharing one result list and one list of remaining product names.
		/// </summary>
		static List<License.ProductInfo> FindC1Product(string projectJson)
		{
			var jobj = JObject.Parse(projectJson);

			var dependencies = jobj["dependencies"] != null ? JObject.Parse(jobj["dependencies"].ToString()) : null;
			var frameworks = jobj["frameworks"] != null ? JObject.Parse(jobj["frameworks"].ToString()) : null;

			var result = new List<License.ProductInfo>();
			// ValidateDesignTimeLicense removes a product name once it has been reported, so a
			// package listed both at top level and under a framework yields a single entry.
			var allProductsName = Product.All.Select(p => p.Key).ToList();

			if (dependencies != null)
			{
				ValidateDesignTimeLicense(dependencies, result, allProductsName);
			}

			if (frameworks != null)
			{
				foreach (var framework in frameworks)
				{
				    if(framework.Value["dependencies"] != null)
	                    ValidateDesignTimeLicense(JObject.Parse(framework.Value["dependencies"].ToString()), result, allProductsName);
	            }
			}
		    return result;
		}

		static void ValidateDesignTimeLicense(JObject propertyNode, List<License.ProductInfo> result, List<string> allProductsName)
		{
			foreach (var package in propertyNode.Properties())
			{
				var productName = package.Name;
                // A trailing ".ja" is stripped before lookup, so "X.ja" is matched as product "X".
                var isJPPackage = productName.EndsWith(".ja");
                if (isJPPackage)
                {
					productName = productName.Substring(0, productName.Length - ".ja".Length);
				}
				if (allProductsName.Contains(productName))
				{
					var product = Product.All[productName];
					var productCodeGuids = product.ProductCodeGuids;
					// The license lookup uses the package's dependency value together with the
					// product's code GUIDs; when there are no GUIDs, no license is looked up.
					var designTimeLicense = productCodeGuids != null
											? ProductLicense.GetInstalledLicense(package.Value.ToString(), productCodeGuids.ToList())
											: null;

					// Each product starts as Unknown, with an empty GUID and an empty runtime key.
					var productInfo = new License.ProductInfo
					{
						Name = productName,
						KeyFieldName = product.KeyFieldName,
						Guid = Guid.Empty.ToString(),
						Status = License.ProductStatus.Unknown,
						RuntimeKey = "",
					};

				    if (designTimeLicense != null)
				    {
                        bool isValid = true;
                        // A ".ja" package accepts only a license whose vendor code starts with
                        // "JP"; any other license is ignored and the status stays Unknown.
                        if (isJPPackage)
                        {
                            isValid = false;
                            if (designTimeLicense.VendorCode.StartsWith("JP"))
                            {
                                isValid = true;
                            }
                        }

						if (isValid)
						{
							if (!designTimeLicense.IsExpired)
							{
								productInfo.Guid = designTimeLicense.ProductGuid.ToString();
								productInfo.Status = License.ProductStatus.Product;
								productInfo.RuntimeKey = StandardLicenseProcessor.GenerateRunTimeKey(designTimeLicense);
							}
							else
							{
								productInfo.Status = License.ProductStatus.Expired;
							}
						}
                    }

					// A product without a valid license (Unknown or Expired) falls back to the
					// evaluation check. If it is a trial with zero or more days left, it becomes
					// Trail and gets an evaluation runtime key; with fewer than zero days it
					// becomes TrialExpired; if it is not a trial, its status stays as it was.
					if (productInfo.Status != License.ProductStatus.Product)
					{
						var isTrail = false;
						var productGuids = Product.All[productInfo.Name].ProductCodeGuids.ToList();
						var trialTime = StandardLicenseProcessor.GetEvaluationDaysLeft(productGuids, ref isTrail);
						if (isTrail)
						{
							if (trialTime >= 0)
							{
								productInfo.Status = License.ProductStatus.Trail;
								productInfo.RuntimeKey = StandardLicenseProcessor.GenerateEvalRuntimeKey();
							}
							else
							{
								productInfo.Status = License.ProductStatus.TrialExpired;
							}
						}
					}

					result.Add(productInfo);
					allProductsName.Remove(productName);
				}
			}
		}
	}
}
