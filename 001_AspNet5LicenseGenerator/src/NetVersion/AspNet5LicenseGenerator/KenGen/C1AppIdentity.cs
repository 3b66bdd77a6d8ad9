/*
 * Pairs a Name string with an AppId string, both readable and settable only within this assembly.
 */
namespace AspNet5LicenseGenerator.KenGen
{
    class C1AppIdentity
    {
        internal string Name { get; set; }
        internal string AppId { get; set; }
    }
}
