/*
 * Unity component whose per-frame Update is empty, so attaching it has no effect.
 */
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    private void Update()
    {
    }
}
