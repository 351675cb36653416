namespace GaltaRo.Shared
{
    /// <summary>
    /// Holds no state or members; location lookups go through LocationService instead.
    /// </summary>
    public class LocatorHelper
    {
        public LocatorHelper()
        {
        }
    }
}
