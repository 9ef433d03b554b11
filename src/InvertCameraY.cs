/*
 * Flips the attached camera's image vertically by negating Y in its projection matrix. Backface
 * culling is reversed around each render because the flip reverses triangle winding.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class InvertCameraY : MonoBehaviour
{
    void OnPreCull()
    {
        // Resetting both matrices first stops the Y scale from compounding every frame.
        camera.ResetWorldToCameraMatrix();
        camera.ResetProjectionMatrix();
        // invert Y detail
        camera.projectionMatrix = camera.projectionMatrix * Matrix4x4.Scale(new Vector3(1, -1, 1));
    }

    void OnPreRender()
    {
        GL.SetRevertBackfacing(true);
    }

    void OnPostRender()
    {
        GL.SetRevertBackfacing(false);
    }
}
