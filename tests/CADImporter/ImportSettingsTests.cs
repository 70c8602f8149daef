/*
 * Drives the ImportSettings dialog through Host commands, as a user would, and reads back what
 * GetImportSettings hands over. Each test opens the dialog by fetching ImportSettings.Instance and
 * calling Create, then checks which option a control sets, or that the dialog is gone once a frame
 * has run after Cancel or Close.
 */
using CADImporter_V2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CADImporter_V2.CADImporterOption;

namespace CADImporterTests
{
    public class ImportSettingsTests : CadTestBase
    {
        const string Content = "Canvas/ImportSettings/Content/";

        static ImportSettings Open()
        {
            ImportSettings dialog = ImportSettings.Instance;
            dialog.Create();
            return dialog;
        }

        [Fact]
        public void ImportClick_HandsTheControlsToImportActionAndClosesAfterTheFrame()
        {
            UseOwnRenderMat();
            ImportSettings dialog = Open();
            CADImporterOption chosen = null;
            int calls = 0;
            dialog.ImportAction = () =>
            {
                calls++;
                // Reads the options inside the callback, at the moment Import fires, while the
                // controls still exist.
                chosen = dialog.GetImportSettings();
            };

            Host.Command("set Dropdown 1");
            Host.Command("set Slider 7.6");
            Host.Command("click " + Content + "Item_3/Toggle");
            Host.Command("click " + Content + "Item_4/Toggle");
            Host.Command("click " + Content + "Item_5/Toggle");
            // The label shows the slider's 7.6, while the option read below ends up as 7.
            Assert.Equal("7.6", GameObject.Find(Content + "Item_2/Text_Value").GetComponent<Text>().text);
            Host.Command("click Bt_Import");

            Assert.Equal(1, calls);
            Assert.Equal(UpAxis.Y_Up, chosen.upAxis);
            Assert.Equal(7, chosen.meshResolution);
            Assert.False(chosen.usePhysicalMaterialColor);
            Assert.True(chosen.useMetallic);
            Assert.True(chosen.useCast);
            Assert.Same(RenderShader, chosen.renderShader);
            // Right after the click the dialog still exists; UnityEngine.Object's bool conversion
            // turns false only once Host.Step has run the frame, and Instance then gives a new
            // dialog.
            Assert.True(dialog);
            Host.Step();
            Assert.False(dialog);
            Assert.Null(GameObject.Find("ImportSettings"));
            Assert.NotSame(dialog, ImportSettings.Instance);
        }

        [Theory]
        [InlineData(0, UpAxis.Z_Up)]
        [InlineData(2, UpAxis.X_Up)]
        public void Dropdown_ListsTheUpAxesInReverseEnumOrder(int index, UpAxis axis)
        {
            ImportSettings dialog = Open();

            Host.Command("set Dropdown " + index);

            // Together with index 1 giving Y_Up in the import test, the list runs Z_Up, Y_Up,
            // X_Up.
            Assert.Equal(axis, dialog.GetImportSettings().upAxis);
        }

        [Theory]
        [InlineData("Bt_Cancel")]
        [InlineData("Bt_Close")]
        public void CancelAndClose_DestroyTheDialog(string button)
        {
            ImportSettings dialog = Open();
            // Fails the test if either button runs the import.
            dialog.ImportAction = () => Assert.Fail("ImportAction ran");

            Host.Command("click " + button);
            Host.Step();

            Assert.False(dialog);
            Assert.Null(GameObject.Find("ImportSettings"));
        }
    }
}
