using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IxviRen;
using IxviRenDevice;
using ParamGridView;
using PD_X_DetSoft;
using Xunit;
using static PDXDetSoftTests.BaseStationRun;

namespace PDXDetSoftTests
{
    [Collection("PDXDetSoft")]
    public class RadioTests
    {
        [Fact]
        public void FirmwareGoesToTheDetectorByRadioWithTheMissingFrameSentAgain()
        {
            Test("detector mac=20-00-01 family=8 device=0 pdid=300 customer=1 hwrev=2 lose=2\n", run =>
            {
                byte[] image = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();
                // header tags as fwLoader reads them: the value is the second bracketed field
                var file = new StringBuilder("# test image\n<Typ>=<PD-X>\n<Family>=<8>\n<DetTyp>=<0>\n<HwId>=<1,2>\n" +
                    "<Customer>=<1>\n<Loader>=<1>\n<Noise>=<0>\n<StreamLen>=<200>\n");
                for (int i = 0; i < image.Length; i += 20)
                    file.Append(string.Join(" ", image.Skip(i).Take(20).Select(b => b.ToString("X2")))).Append('\n');
                string path = Path.Combine(run.Dir, "PD-X_ENC.txt");
                File.WriteAllText(path, file.Append("q\n").ToString());

                Assert.True(WaitFor(() => run.Lines().Count == 1 && run.Lines()[0][2] == "PD-X"));
                run.BsEvent("loadFwToAll", path);
                var detector = run.Sim.Station.Detectors.Single();
                Assert.True(WaitFor(() => run.Lines()[0].Last().StartsWith("fwUploadSuccess"), 30000));
                Assert.True(detector.FirmwareLoaded);
                Assert.Empty(detector.Lose);
                Assert.Equal(image, detector.Firmware.Values.SelectMany(f => f).ToArray());
            });
        }

        [Fact]
        public void ParameterPageIsReadIntoTheParameterViewAndAnEditedValueIsSet()
        {
            // The descriptors of a PD-X (family 8), read from a simulated detector as the program reads them.
            string descriptorFile = SimSite.DescriptorFile(8, 301);
            byte[] descriptors;
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 301).Replace("\"family\": 0", "\"family\": 8"))))
            {
                site.FindWithDescriptors(5);
                descriptors = File.ReadAllBytes(descriptorFile);
            }
            File.WriteAllBytes(descriptorFile, descriptors);
            try
            {
                Test("detector mac=40-00-01 family=8 device=0 pdid=301\npage mac=40-00-01 nr=1 data=02 58 FF EC 05\n", run =>
                {
                    Assert.True(WaitFor(() => run.Lines().Count == 1 && run.Lines()[0][2] == "PD-X"));
                    run.BsEvent("showParameterList", 0);
                    tn pod = run.Tns.Single();
                    var view = (Form)Field(pod, "_parameterView");
                    var det = (Detector)Field(Field(pod, "_iniFileHelp"), "_det");
                    var dgv = ((Panel)Field(view, "parameterViewPanel")).Controls.OfType<DataGridView>().Single();
                    Func<RowDescriptor.RowType, int, DataGridViewRow> find = (type, number) => dgv.Rows.Cast<DataGridViewRow>()
                        .First(r => ((RowDescriptor)r.Tag).Type == type && ((RowDescriptor)r.Tag).Number == number);

                    // the user opens page 1: it is requested by radio and its values are shown
                    DataGridViewRow page = find(RowDescriptor.RowType.Page, 1), height = find(RowDescriptor.RowType.Parameter, 600);
                    dgv.CurrentCell = page.Cells[0];
                    if (((RowDescriptor)page.Tag).Collapsed)
                        Invoke(Field(view, "_paramGrid"), "TogglePageCollapseState", page);
                    Assert.True(WaitFor(() => "600.00".Equals(height.Cells[2].Value)));
                    Assert.Equal(-20.0, (double)det.DetParamValues[601].ValueConditioned);

                    // and edits a value: it goes to the detector by radio
                    dgv.CurrentCell = height.Cells[2];
                    dgv.BeginEdit(false);
                    dgv.EditingControl.Text = "700.00";
                    dgv.EndEdit();
                    var detector = run.Sim.Station.Detectors.Single();
                    Assert.True(WaitFor(() => detector.Params.ContainsKey(600)));
                    Assert.Equal(700, detector.Params[600]);
                });
            }
            finally
            {
                File.Delete(descriptorFile);
            }
        }
    }
}
