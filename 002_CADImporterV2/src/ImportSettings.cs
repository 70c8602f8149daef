/*
 * Shows an import settings panel, created from a prefab under the scene's Canvas, and turns its
 * controls into a CADImporterOption. Instance builds the panel lazily. Create must be called next,
 * because it looks up the child controls and wires the buttons that GetImportSettings and the
 * listeners depend on. The Import button fires ImportAction and then destroys the panel. Close and
 * Cancel only destroy it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CADImporter_V2 {
    public class ImportSettings : MonoBehaviour {
        private static ImportSettings instance;

        public static ImportSettings Instance
        {
            get
            {
                // A destroyed panel compares equal to null in Unity, so after Cancel the next
                // access instantiates a new copy of the prefab.
                if (instance == null)
                {
                    GameObject go = Instantiate(Resources.Load("Prefabs/ImportSettings")) as GameObject;
                    go.name = "ImportSettings";
                    // Needs a GameObject named Canvas; the panel is parented to it and then
                    // centred by zeroing anchoredPosition3D.
                    go.transform.SetParent(GameObject.Find("Canvas").transform);
                    go.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                    instance = go.GetComponent<ImportSettings>();
                }
                return instance;
            }
        }
        private Button btClose;

        private Button btImport;
        private Button btCancel;

        private Dropdown upAxisDropdown;
        private Slider meshResolutionSlider;
        private Toggle usePhysicalMaterialColorToggle;
        private Toggle useMetallicToggle;
        private Toggle useCastToggle;

        /// <summary>
        /// Invoked by Import with no null check, so it must be assigned before the Import button is
        /// pressed.
        /// </summary>
        public UnityAction ImportAction;

        void Start() {

        }

        /// <summary>
        /// Until this runs, every control field is null and GetImportSettings cannot read them.
        /// </summary>
        public void Create() {
            GetItem();
        }

        void Import() {
            GetImportSettings();
            ImportAction.Invoke();
            Cancel();
        }

        public void Cancel() {
            Destroy(gameObject);
        }

        public CADImporterOption GetImportSettings() {
            CADImporterOption importerOption = new CADImporterOption();
            // The dropdown order is the reverse of the UpAxis enum: index 0 gives Z_Up (enum value
            // 2) and index 2 gives X_Up (value 0). Any other index keeps the default Z_Up.
            switch (upAxisDropdown.value) {
                case 0:
                    importerOption.upAxis = CADImporterOption.UpAxis.Z_Up;
                    break;
                case 1:
                    importerOption.upAxis = CADImporterOption.UpAxis.Y_Up;
                    break;
                case 2:
                    importerOption.upAxis = CADImporterOption.UpAxis.X_Up;
                    break;
            }
            // The slider value is truncated, so 4.7 becomes 4, and the meshResolution setter then
            // clamps it to 0 to 10.
            importerOption.meshResolution = (int)meshResolutionSlider.value;
            importerOption.usePhysicalMaterialColor = usePhysicalMaterialColorToggle.isOn;
            importerOption.useMetallic = useMetallicToggle.isOn;
            importerOption.useCast = useCastToggle.isOn;
            // The shader is taken from a material resource, which is loaded again on each call.
            importerOption.renderShader = Resources.Load<Material>("Materials/RenderMat").shader;
            return importerOption;
        }
        void GetItem() {
            // The paths are relative to the panel. If a child is missing, Find returns null and
            // the GetComponent call throws.
            btClose = transform.Find("Title/Bt_Close").GetComponent<Button>();

            upAxisDropdown = transform.Find("Content/Item_1/Dropdown").GetComponent<Dropdown>();
            meshResolutionSlider = transform.Find("Content/Item_2/Slider").GetComponent<Slider>();
            usePhysicalMaterialColorToggle = transform.Find("Content/Item_3/Toggle").GetComponent<Toggle>();
            useMetallicToggle = transform.Find("Content/Item_4/Toggle").GetComponent<Toggle>();
            useCastToggle = transform.Find("Content/Item_5/Toggle").GetComponent<Toggle>();
            btImport = transform.Find("Content/Item_6/Bt_Import").GetComponent<Button>();
            btCancel = transform.Find("Content/Item_6/Bt_Cancel").GetComponent<Button>();

            // Copies the slider value into the sibling Text_Value label while the user drags.
            meshResolutionSlider.onValueChanged.AddListener((float x) => {
                meshResolutionSlider.transform.parent.Find("Text_Value").GetComponent<Text>().text = x.ToString();
            });

            btClose.onClick.AddListener(Cancel);
            btImport.onClick.AddListener(Import);
            btCancel.onClick.AddListener(Cancel);
        }



    }
}
