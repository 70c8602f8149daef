using System.Linq;
using UnityEngine;
using Xunit;

namespace ViewerRuleTests
{
    public class TreeNodeTests
    {
        static GameObject Child(GameObject parent, string name, bool rendered)
        {
            var go = new GameObject(name);
            if (rendered)
            {
                go.AddComponent<MeshRenderer>();
            }
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        [Fact]
        public void NodesWithoutRendererAreLiftedOut()
        {
            Host.Reset();
            var model = new GameObject("Model");
            var group = Child(model, "Group", false);
            var wheel = Child(group, "Wheel", true);
            Child(wheel, "Hub", true);
            Child(group, "Axle", true);
            var body = Child(model, "Body", true);
            Child(body, "Empty", false);

            var root = new TreeNode<string>("Model", model);

            Assert.Equal(new[] { "Body", "Wheel", "Axle" }, root.Children.Select(n => n.Name));
            Assert.All(root.Children, n => Assert.Same(root, n.Parent));
            Assert.All(root.Children, n => Assert.Equal(1, n.Depth));
            Assert.Same(wheel, root.Children[1].GameObject);
            Assert.Empty(root.Children[0].Children);
            Assert.Equal("Model\n-Body\n-Wheel\n--Hub\n-Axle\n", root.PrintTree());
            Assert.Equal(5, root.TotalNodeCount);
            Assert.Same(root, root.Children[1].Children[0].Root);
        }
    }
}
