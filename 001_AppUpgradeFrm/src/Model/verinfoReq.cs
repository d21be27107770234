/*
 * Request body sent as JSON to the upgrade server: product id and the current local version.
 */
namespace AppUpgradeFrm.Model
{
    public class verinfoReq
    {
        public string cpId { get; set; }

        public string now_verctrl { get; set; }
    }
}
