using System.IO;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class BackupTests
    {
        [Fact]
        public void ABackupRestoresTheValuesWritableAtTheUserLevel()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(9, 941))))
            {
                Detector det = site.FindWithDescriptors(9);
                string file = Path.Combine(Path.GetTempPath(), "backup941.sysaza");
                bool backedUp = false, restored = false;
                det.BackupComplete += (s, ok) => backedUp = ok;
                det.RestoreComplete += (s, ok) => restored = ok;
                try
                {
                    det.BackupDetectorData(file);
                    SimSite.Wait(() => backedUp, "end of backup");
                    var detection = site.SimDetector(0).pages[1].@params;
                    detection[0].value = 1000; // mounting height, writable by users
                    detection[1].value = 100;  // lane offset, writable by users
                    site.SimDetector(0).pages[0].@params[1].value = 9; // customer id, read-only

                    det.RestoreDetectorDataFromFile(file, SelbeFenLib.GetSelbeFenLib().GetUserLevelManager());
                    SimSite.Wait(() => restored, "end of restore");

                    Assert.Equal(600, detection[0].value);
                    Assert.Equal(-20, detection[1].value);
                    Assert.Equal(9, site.SimDetector(0).pages[0].@params[1].value);

                    // A file holding another type is not read into objects, and the restore still ends.
                    using (var f = new FileStream(file, FileMode.Create))
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, new NotSavedData());
                    restored = false;
                    det.RestoreDetectorDataFromFile(file, SelbeFenLib.GetSelbeFenLib().GetUserLevelManager());
                    SimSite.Wait(() => restored, "end of the second restore");
                    Assert.False(NotSavedData.Built);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }
    }
}
