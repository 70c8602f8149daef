/*
 * Serializable data for one model load: file path, IPC flag, MV_LoadModel reference.
 */
using System;

namespace MireVio.ModelViewer {
  [Serializable]
  public class ModelLoadContext {
    public string filePath;
    public bool reportOverIPC;
    public MV_LoadModel godClass;
  }
}
