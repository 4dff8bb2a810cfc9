using UnityEngine;

public class JCloudDocumentOperation {
    /// <summary>
    /// Between 0 and 1
    /// </summary>
    public float progress;

    /// <summary>
    /// Wether or not the operation was successful.
    /// </summary>
    public bool success;

    /// <summary>
    /// The result of the operation, null if there was no result.
    /// </summary>
    public object result;

    /// <summary>
    /// Wether or not the operation has finished.
    /// </summary>
    public bool finished;

    /// <summary>
    /// An optional error, if the operation was unsuccessful.
    /// </summary>
    public JCloudDocumentError? error;
}
