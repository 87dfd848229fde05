namespace Extension.Resources
{
    /// <summary>
    /// Names FormResource.resx: the English texts of the library's forms, keyed by control name
    /// and applied with CommonFunctions.ApplyResource.
    /// </summary>
    public class FormResource
    {
    }
}
