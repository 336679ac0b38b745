using static IxvaVia.General.NavChecker;

namespace IxvaVia.Screens
{
    /// <summary>
    /// The permit editor of Frm_PermitsModify_FromCalendar, opened from the client editor or the
    /// permit lists. It goes back the way Frm_PermitsAdd does after saving.
    /// </summary>
    public class Frm_PermitsModify : Frm_PermitsModify_FromCalendar
    {
        public Frm_PermitsModify(string contractNumber, string contractClient)
            : base(contractNumber, contractClient)
        {
        }

        /// <summary>
        /// NavFromClients is read here rather than at construction, because Frm_ClientsModify sets
        /// it after creating this window.
        /// </summary>
        protected override void ReturnToCalendar()
        {
            bool fromClients = NavigationPermits.NavFromClients;
            NavigationPermits.NavFromClients = false;
            Frm_PermitsAdd.ReturnAfterSave(this, fromClients);
        }
    }
}
