/*
 * Event arguments carrying a component instance and, from the two-argument constructor, a
 * StudioGrid; the one-argument constructor leaves grid null.
 */
using System;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using uVisStudio.VisPropertyBox;

namespace uVisStudio {
  public sealed class InstanceEventArgs : EventArgs {
    public readonly VisComponent Instance;
    public readonly StudioGrid grid;

    public InstanceEventArgs(VisComponent instance, StudioGrid grid) {
      Instance = instance;
      this.grid = grid;
    }

    public InstanceEventArgs(VisComponent instance) {
      Instance = instance;
    }
  }
}
