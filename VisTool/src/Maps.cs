namespace VisTool
{
    /// <summary>
    /// Summary description for Maps.
    /// </summary>
    public class Maps   //  This component is renamed from DataMap to Maps
    {
        /// <summary>
        /// Shared map whose TimeMode the SystemMethods time functions read; it must be assigned
        /// before they run.
        /// </summary>
        public static DataMap Hotmap;

    }
}
