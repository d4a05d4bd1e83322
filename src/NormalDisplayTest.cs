/*
 * Debug helper that logs its object's mesh vertex count once at start and stores it in
 * vertexCount, then every frame draws a green ray along each vertex normal.
 */
using UnityEngine;

public class NormalDisplayTest : MonoBehaviour {
    private MeshFilter mf;
    public int vertexCount;
    
    void Start() {
        mf = GetComponent<MeshFilter>();
        Debug.Log(name + " " + mf.mesh.vertexCount);
        vertexCount = mf.mesh.vertexCount;
    }

    void Update() {
        DisplayNormals();
    }

    private void DisplayNormals() {
        var verts = mf.mesh.vertices;
        var norms = mf.mesh.normals;
        
        for (var i = 0; i < mf.mesh.vertexCount; i++) {
            Debug.DrawRay(transform.position + verts[i], norms[i], Color.green);
        }
    }
}
