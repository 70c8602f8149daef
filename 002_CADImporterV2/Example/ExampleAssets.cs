using UnityEngine;
using UnityEngine.UI;
using CADImporter_V2;

namespace CADImporterExample
{
    /// <summary>
    /// What the engine would load for the library: the blank render material, the import-settings
    /// dialog prefab with the children ImportSettings looks up, and the scene's "Canvas".
    /// </summary>
    public static class ExampleAssets
    {
        public static void Register()
        {
            Host.RegisterAsset(new Material(Shader.Find("Standard")) { name = "RenderMat" }, "Materials/RenderMat");
            Host.RegisterAsset(BuildImportSettingsPrefab(), "Prefabs/ImportSettings");
            new GameObject("Canvas").AddComponent<Canvas>();
        }

        static GameObject BuildImportSettingsPrefab()
        {
            var prefab = new GameObject("ImportSettings", typeof(RectTransform));
            prefab.SetActive(false);
            prefab.AddComponent<ImportSettings>();
            Add<Button>(prefab, "Title/Bt_Close");
            var dropdown = Add<Dropdown>(prefab, "Content/Item_1/Dropdown");
            dropdown.options.Add(new Dropdown.OptionData("Z_Up"));
            dropdown.options.Add(new Dropdown.OptionData("Y_Up"));
            dropdown.options.Add(new Dropdown.OptionData("X_Up"));
            var slider = Add<Slider>(prefab, "Content/Item_2/Slider");
            slider.maxValue = 10;
            slider.value = 5;
            Add<Text>(prefab, "Content/Item_2/Text_Value").text = "5";
            Add<Toggle>(prefab, "Content/Item_3/Toggle").isOn = true;
            Add<Toggle>(prefab, "Content/Item_4/Toggle");
            Add<Toggle>(prefab, "Content/Item_5/Toggle");
            Add<Button>(prefab, "Content/Item_6/Bt_Import");
            Add<Button>(prefab, "Content/Item_6/Bt_Cancel");
            return prefab;
        }

        /// <summary>
        /// Adds the objects of the path that are missing under root, then T on the last one.
        /// </summary>
        static T Add<T>(GameObject root, string path) where T : Component
        {
            Transform parent = root.transform;
            foreach (var part in path.Split('/'))
            {
                Transform child = parent.Find(part);
                if (child == null)
                {
                    child = new GameObject(part, typeof(RectTransform)).transform;
                    child.SetParent(parent, false);
                }
                parent = child;
            }
            return parent.gameObject.AddComponent<T>();
        }
    }
}
