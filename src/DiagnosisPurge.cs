/*
 * Reports the purge status of the PIB's IPS as a diagnosis entry. Check fails only when a purger
 * exists, reports its purge as existing (Yes) and has not purged. A null PIB, IPS or purger, or
 * any other Existing value, passes. ErrorDetails names the current purge state with a resource
 * text.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.IPS
{
    public class DiagnosisPurge : ITpuTpuWndDiagnosisEntry
    {
        #region Constructors
        #endregion

        #region Properties

        private PIB.PIB PIB
        {
            get { return global::DRAVEVIO.Robotics.Paint.PIB.PIB.Instance; }
        }

        #endregion

        #region Methods

        private string GetString(string id)
        {
            // Loads this instance's resource set on each call and returns the entry for id.
            return Resources.ResourceManager.Instance.LoadResources(this).GetString(id);
        }

        #endregion

        #region ITpuTpuWndDiagnosisEntry Members

        bool ITpuTpuWndDiagnosisEntry.Check()
        {
            return (PIB is null || PIB.IPS is null || PIB.IPS.Purger is null || PIB.IPS.Purger.IsPurgeExisting != ici.ips.Existing.Yes || PIB.IPS.Purger.Purged);
        }

        string ITpuTpuWndDiagnosisEntry.CheckText
        {
            get { return GetString("CheckingPurgeStatus"); }
        }

        string ITpuTpuWndDiagnosisEntry.ErrorDetails
        {
            get
            {
                if (PIB != null && PIB.IPS != null && PIB.IPS.Purger != null)
                {
                    if (PIB.IPS.Purger.IsPurgeExisting == ici.ips.Existing.Yes)
                    {
                        // Each listed purge state maps to the resource entry of the same name. Any
                        // state not listed, a purge not reported as existing, or a null PIB, IPS
                        // or purger gives an empty string.
                        switch (PIB.IPS.Purger.PurgeState)
                        {
                            case ici.ips.PurgeState.Initializing:
                                return GetString("Initializing");
                            case ici.ips.PurgeState.NonEx:
                                return GetString("NonEx");
                            case ici.ips.PurgeState.Purging:
                                return GetString("Purging");
                            case ici.ips.PurgeState.PurgingComplete:
                                return GetString("PurgingComplete");
                            case ici.ips.PurgeState.WaitingForHighFlow:
                                return GetString("WaitingForHighFlow");
                            case ici.ips.PurgeState.WaitingForNormalFlow:
                                return GetString("WaitingForNormalFlow");
                        }
                    }
                }
                return string.Empty;
            }
        }
        #endregion
    }
}
