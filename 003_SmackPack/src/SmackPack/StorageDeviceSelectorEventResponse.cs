using System;

namespace SmackPack
{
  /// <summary>
  /// How the StorageDeviceSelector component should handle the StorageDevice
  /// variable in the GameComponent EventArgs.
  /// </summary>
  public enum StorageDeviceSelectorEventResponse
  {
    /// <summary>
    /// Do not attempt to select a StorageDevice. Use values already set to
    /// StorageDeviceName and StorageDevice. Fire the event.
    /// </summary>
    None,
    /// <summary>
    /// Prompt for a StorageDevice in the GameComponent event handler.
    /// </summary>
    Prompt,
    /// <summary>
    /// Force a selection of the first StorageDevice ID found in the search.
    /// Fire the event.
    /// </summary>
    Force
  }
}
