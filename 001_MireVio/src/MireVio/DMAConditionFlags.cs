/*
 * Bit flags that combine with bitwise OR: None is zero, and each other member is one bit.
 */
namespace MireVio {
	[System.Flags]
	[System.Serializable]
	public enum DMAConditionFlags {
		None = 0,
		BuildOnly = 1 << 0,
		SingleSceneEditorOnly = 1 << 1
	}
}
