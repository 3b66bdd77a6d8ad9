namespace EnvDTE {
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;


    /// <summary>
    /// ComImport with TypeIdentifier makes this interface type-equivalent to the EnvDTE type with
    /// the same GUID. The GUID and the full type name must match exactly.
    /// </summary>
    [ComImport, TypeIdentifier, DefaultMember("Name"),
        GuidAttribute("866311E6-C887-4143-9833-645F5B93F6F1")]
    public interface Project {

        /// <summary>
        /// Dispatch IDs must match the COM interface.
        /// </summary>
        [DispId(202)]
        ProjectItems ProjectItems {
            [DispId(202)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    [ComImport, DefaultMember("Item"), TypeIdentifier,
        GuidAttribute("8E2F1269-185E-43C7-8899-950AD2769CCF")]
    public interface ProjectItems : IEnumerable {

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(207)]
        ProjectItem AddFromFileCopy([MarshalAs(UnmanagedType.BStr), In] string FilePath);
    }
    [ComImport, TypeIdentifier,
        GuidAttribute("0B48100A-473E-433C-AB8F-66B9739AB620")]
    public interface ProjectItem {
    }
}
