/*
 * Holds the scene's point paths: one shared general path and a list of stage paths indexed by the
 * actors' pathNumber.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PathManager : MonoBehaviour {

    [System.Serializable]
    public class ActorPath
    {
        public List<Vector3> path;
        public bool editorDrawPath = true;

        /// <summary>
        /// Each new path starts with one point at (0, 0, 10).
        /// </summary>
        public ActorPath()
        {
            path = new List<Vector3>();
            Vector3 pos = Vector3.forward * 10;
            path.Add(pos);
            editorDrawPath = true;
        }
    }

    public ActorPath generalPath;
    public List<ActorPath> stagePaths;

}
