using System.Threading.Tasks;
using MireVio.ModelViewer;
using UnityEngine;
using Xunit;

namespace ViewerRuleTests
{
    public class ModelFileLoaderExtensionsTests
    {
        sealed class ListedLoader : IModelAssetLoader
        {
            public ListedLoader(params string[] extensions)
            {
                SupportedFileExtensions = extensions;
            }

            public string[] SupportedFileExtensions { get; }

            public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context)
            {
                return Task.FromResult(default(ModelLoadResults));
            }
        }

        [Fact]
        public void OSFileFilterListsPatternsAndBareExtensions()
        {
            var filter = new[] { ".fbx", ".obj" }.GetOSFileFilter();
            Assert.Equal("*.fbx; *.obj;", filter.Name);
            Assert.Equal(new[] { "fbx", "obj" }, filter.Extensions);

            var single = new[] { ".step" }.GetOSFileFilter();
            Assert.Equal("*.step;", single.Name);
            Assert.Equal("", ModelFileLoaderExtensions.GetOSFileFilterString(new string[0]));
        }

        [Fact]
        public void SupportsFileExtensionIgnoresCaseButNeedsTheDot()
        {
            Host.Reset();
            var go = new GameObject("Loaders");
            var triLib = go.AddComponent<TriLibAssetLoader>();
            var cad = go.AddComponent<LKGCADAssetLoader>();

            Assert.True(triLib.SupportsFileExtension(".FBX"));
            Assert.True(triLib.SupportsFileExtension(".obj"));
            Assert.False(triLib.SupportsFileExtension("fbx"));
            Assert.False(triLib.SupportsFileExtension(".step"));
            Assert.True(cad.SupportsFileExtension(".StP"));
        }

        [Fact]
        public void AllSupportedExtensionsAreAnOrderedCaseSensitiveUnion()
        {
            var loaders = new IModelAssetLoader[]
            {
                new ListedLoader(".fbx", ".obj"),
                new ListedLoader(".OBJ", ".fbx", ".step"),
                new ListedLoader(".step", ".igs"),
            };
            Assert.Equal(new[] { ".fbx", ".obj", ".OBJ", ".step", ".igs" }, loaders.GetAllFileSupportedExtensions());
        }
    }
}
