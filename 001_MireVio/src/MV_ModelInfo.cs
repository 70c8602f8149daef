using UnityEngine;

public class MV_ModelInfo : MonoBehaviour
{
	
	/// <summary>
	/// Contains tree of the model loaded. Each node has the name of model, and a reference to the gameobject itself.
	/// </summary>
	public TreeNode<string> treeNode;
	public Vector3 modelCenter;
	public Bounds modelBounds;
	public string fileExtension = "";



	/// <summary>
	/// The root node represents this GameObject at depth 0.
	/// </summary>
	void Awake()
	{
		treeNode = new TreeNode<string>( this.gameObject.name, this.gameObject, 0 );
	}

	void PrintMaterialShaderInfo()
	{
		Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
		foreach ( Renderer rend in renderers )
		{
			Debug.Log( $"SHADER/MATERIAL CHECK: {rend.sharedMaterial} / {rend.sharedMaterial.shader}" );
		}
	}

}
