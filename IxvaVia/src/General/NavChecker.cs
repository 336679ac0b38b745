namespace IxvaVia.General
{
    public static class NavChecker // This is used to store the values of the different navigation per session
    {
        
        /// <summary>
        /// This class is Allows a user to do a spcific action on navigation
        /// </summary>
        public class NavigationPermits
        {
            /// <summary>
            /// Static, so one value is shared across the process until it exits. It starts as
            /// false.
            /// </summary>
            public static bool NavFromClients { get; set; }
        }
    }
}
