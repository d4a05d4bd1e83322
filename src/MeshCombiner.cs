/*
 * Replaces the separate tagged meshes of a room's ship objects with a few combined meshes, one per
 * tag and per vertex-limit chunk. The CombineMesh coroutine groups mesh filters by tag through
 * GetMeshFilters and splits each group with SplitMeshFiltersOnVertexCount. It builds each chunk
 * into one five-submesh mesh with SeperateSubMeshes, files the new objects into a fresh
 * RoomObject, then destroys the unpooled originals. All working state lives in static fields, so
 * one coroutine run at a time owns them, and callers read the results from roomObject. Work is
 * spread over frames by a stopwatch budget, and the list-based CombineMesh overload is a separate
 * vertex-limited batcher.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class MeshCombiner {
    /// <summary>
    /// Reused by every GetMeshFilters call: it is cleared and refilled, and the same instance is
    /// returned, so a later call empties the result of an earlier one.
    /// </summary>
    private static Dictionary<string, List<MeshFilterData>> meshFilderDict = new Dictionary<string, List<MeshFilterData>>();
    /// <summary>
    /// Scratch value filled for each accepted filter; since MeshFilterData is a struct, adding it
    /// to a list stores a copy, so reusing it does not make entries share data.
    /// </summary>
    private static MeshFilterData temp;
    public static bool loadingComplete = true;
    /// <summary>
    /// Replaced with a new RoomObject at the start of each CombineMesh run; the combined roof,
    /// wall, hull and floor objects are collected in it as the coroutine runs.
    /// </summary>
    public static RoomObject roomObject;
    /// <summary>
    /// Estimated milliseconds per item processed so far, added to the elapsed time to predict
    /// whether one more item would pass the frame budget.
    /// </summary>
    private static float everageTime;
    /// <summary>
    /// Measures time spent since the coroutine last yielded; it is reset and restarted on every
    /// yield.
    /// </summary>
    static Stopwatch sw = new Stopwatch();
    static List<Renderer> renderes = new List<Renderer>();

    static GameObject combinedMeshes;
    private static Dictionary<string, List<MeshFilterData>> meshdict;
    private static Dictionary<int, List<MeshFilter>> seperatedMeshes;
    private static GameObject meshObject;
    private static MeshFilter meshFilter;
    private static MeshRenderer meshRenderer;
    /// <summary>
    /// Count of tag groups finished, used as the divisor for the per-group time estimate at the end
    /// of each group.
    /// </summary>
    private static int index;

    /// <summary>
    /// Most vertices allowed in one combined batch; a new batch opens once the running count
    /// reaches this value.
    /// </summary>
    public const int vertexLimit = 65535;

    /// <summary>
    /// Pairs a source mesh filter with its ship object's toPool flag, which decides whether the
    /// original object is destroyed after combining.
    /// </summary>
    struct MeshFilterData {
        public bool toPool;
        public MeshFilter meshFilter;
    }

    /// <summary>
    /// Groups the mesh filters of every ship object by tag, skipping null entries, objects without
    /// meshes and filters tagged Untagged, CharacterTrigger, Pointer or Ramp. For example filters
    /// tagged Wall, Wall, Floor and Ramp give Wall with 2 entries and Floor with 1.
    /// </summary>
    static Dictionary<string, List<MeshFilterData>> GetMeshFilters(List<EventTreeSystem.ShipObjectData> shipObjectsData) {
        meshFilderDict.Clear();
        for (int i = 0; i < shipObjectsData.Count; i++) {
            //Check for null ship object data or for ship object data with no reference to a ship object
            if (shipObjectsData[i] != null && shipObjectsData[i].shipObject != null && shipObjectsData[i].shipObject.meshes != null) {
                //clean up any missing meshes
                shipObjectsData[i].shipObject.Meshes.RemoveAll(item => item == null);
                for (int j = 0; j < shipObjectsData[i].shipObject.Meshes.Count; j++) {
                    if (shipObjectsData[i].shipObject.Meshes[j].tag != "Untagged" && shipObjectsData[i].shipObject.Meshes[j].tag != "CharacterTrigger" && shipObjectsData[i].shipObject.Meshes[j].tag != "Pointer" && shipObjectsData[i].shipObject.Meshes[j].tag != "Ramp") {
                        // Each entry carries the owning object's toPool flag, so all filters from
                        // one ship object share the same pooling decision.
                        temp.meshFilter = shipObjectsData[i].shipObject.Meshes[j];
                        temp.toPool = shipObjectsData[i].shipObject.toPool;
                        if (!meshFilderDict.ContainsKey(shipObjectsData[i].shipObject.Meshes[j].tag)) {
                            meshFilderDict.Add(shipObjectsData[i].shipObject.Meshes[j].tag, new List<MeshFilterData>() { temp });
                        }
                        else {
                            meshFilderDict[shipObjectsData[i].shipObject.Meshes[j].tag].Add(temp);
                        }
                    }
                }
            }
        }
        return meshFilderDict;
    }

    /// <summary>
    /// Coroutine that builds the combined room under t at pos; it must be driven, for example with
    /// StartCoroutine, until it ends, and the combined objects appear in roomObject progressively
    /// as it runs.
    /// </summary>
    public static IEnumerator CombineMesh(List<EventTreeSystem.ShipObjectData> shipObjectsData, Transform t, Vector3 pos, int roomIndex) {
        renderes.Clear();
        everageTime = 0;
        sw.Start();
        combinedMeshes = new GameObject();
        combinedMeshes.name = "CombinedRoom: " + roomIndex;
        combinedMeshes.transform.SetParent(t);
        combinedMeshes.transform.position = pos;

        //Create a dictionary that combines each meshfilter based on it's tag
        meshdict = GetMeshFilters(shipObjectsData);
       
        //This object holds the combined wall, floor, hull and roof
        roomObject = new RoomObject();
        roomObject.parent = combinedMeshes;

        //This loop puts all the reference materials together in a list
        Renderer ren = null;
        // One pass per tag: collect renderers, split by vertex count, build a combined object per
        // chunk, then destroy the unpooled originals.
        foreach (KeyValuePair<string, List<MeshFilterData>> pair in meshdict) {
            renderes.Clear();
            // Drops entries whose filter was destroyed since grouping, so the later loops and the
            // vertex split only see live filters.
            pair.Value.RemoveAll(item => item.meshFilter == null);
            for (int i = 0; i < pair.Value.Count; i++) {
                if (pair.Value[i].meshFilter != null) {
                    ren = pair.Value[i].meshFilter.GetComponent<Renderer>();
                }
                if (ren != null) {
                    renderes.Add(ren);
                }
                // Frame budget check: the average per item is elapsed milliseconds divided by
                // items done, an integer division. With a limit of 5 ms, 4 ms elapsed at i = 2
                // gives an average of 2, and 4 + 2 = 6 > 5, so the loop yields and the stopwatch
                // restarts. The limit is maxCalculationTime clamped to 1..100 ms.
                if (sw.ElapsedMilliseconds > 0.1f && i > 0) {
                    everageTime = sw.ElapsedMilliseconds / i;
                }
                else {
                    everageTime = 0;
                }
                if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100)) {
                    sw.Stop();
                    sw.Reset();
                    sw.Start();
                    //Split the total work amongst the fram
                    yield return null;
                }
            }
            // Orders renderers by descending material count, so renderes[0], whose materials every
            // combined chunk of this tag uses, is the one with the most materials.
            renderes.Sort(delegate(Renderer a, Renderer b) {
                return b.sharedMaterials.Length.CompareTo(a.sharedMaterials.Length);
            });
            //Checks the total vertex count to make sure the mesh can be combined within the vertex limit.
            seperatedMeshes = SplitMeshFiltersOnVertexCount(pair.Value);
            // Each vertex chunk becomes one new GameObject named after the tag.
            for (int i = 0; i < seperatedMeshes.Count; i++) {
                meshObject = new GameObject();
                meshObject.name = pair.Key;
                meshFilter = meshObject.AddComponent<MeshFilter>();
                meshRenderer = meshObject.AddComponent<MeshRenderer>();
                // Submesh k of the combined mesh is drawn with material k of this array.
                meshRenderer.sharedMaterials = renderes[0].sharedMaterials;
                //Combine the loeseperate submeshes together into into a single mesh, while maintaining the submesh structure
                meshFilter.mesh = new Mesh();
                meshFilter.mesh = SeperateSubMeshes(seperatedMeshes[i]);
                // Default layer for combined objects; Roof and Hull switch to layer 25 below, and
                // tags other than the four cases keep layer 20 and are neither parented nor
                // recorded in roomObject.
                meshObject.layer = 20;
                switch (pair.Key) {
                    case "Roof": {
                            meshObject.layer = 25;
                            roomObject.roof.Add(meshObject);
                            // sharedMesh here is the combined mesh assigned just above, not a
                            // source mesh.
                            roomObject.roofMesh.Add(meshFilter.sharedMesh);
                            roomObject.roofMeshRenderer.Add(meshObject.GetComponent<MeshRenderer>());
                            //Check to see if this is the first object in the array. This is used for setting the parent. 
                            if (i == 0) {
                                meshObject.transform.SetParent(combinedMeshes.transform);
                            }
                            else {
                                // Later chunks hang under the first roof chunk, which is roof[0]
                                // because roomObject is new for this run.
                                meshObject.transform.SetParent(roomObject.roof[0].transform);
                            }
                        }
                        break;
                    case "Wall": {
                            roomObject.wall.Add(meshObject);
                            roomObject.wallMesh.Add(meshFilter.sharedMesh);
                            roomObject.wallMeshRenderer.Add(meshObject.GetComponent<MeshRenderer>());
                            // Walls, hulls and floors get a collider built from the combined mesh;
                            // roof chunks get none.
                            meshObject.AddComponent<MeshCollider>();
                            // Stores the MeshCollider added just above.
                            roomObject.wallCollider.Add(meshObject.GetComponent<Collider>());
                            if (i == 0) {
                                meshObject.transform.SetParent(combinedMeshes.transform);
                            }
                            else {
                                meshObject.transform.SetParent(roomObject.wall[0].transform);
                            }

                        }
                        break;
                    case "Hull": {
                            meshObject.layer = 25;
                            roomObject.hull.Add(meshObject);
                            roomObject.hullMesh.Add(meshFilter.sharedMesh);
                            roomObject.hullMeshRenderer.Add(meshObject.GetComponent<MeshRenderer>());
                            meshObject.AddComponent<MeshCollider>();
                            //Check to see if this is the first object in the array. This is used for setting the parent. 
                            if (i == 0) {
                                meshObject.transform.SetParent(combinedMeshes.transform);
                            }
                            else {
                                meshObject.transform.SetParent(roomObject.hull[0].transform);
                            }
                        }
                        break;
                    case "Floor": {
                            // Floor records its objects and meshes but, unlike the other tags, not
                            // its renderers.
                            roomObject.floor.Add(meshObject);
                            roomObject.floorMesh.Add(meshFilter.sharedMesh);
                            meshObject.AddComponent<MeshCollider>();
                            //Check to see if this is the first object in the array. This is used for setting the parent. 
                            if (i == 0) {
                                meshObject.transform.SetParent(combinedMeshes.transform);
                            }
                            else {
                                meshObject.transform.SetParent(roomObject.floor[0].transform);
                            }
                        }
                        break;
                }
                // Same budget check, counted per chunk built.
                if (sw.ElapsedMilliseconds > 0.1f && i > 0) {
                    everageTime = sw.ElapsedMilliseconds / i;
                } else {
                    everageTime = 0;
                }
                if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100)) {
                    sw.Stop();
                    sw.Reset();
                    sw.Start();
                    //Split the total work amongst the fram
                    yield return null;
                }

            }
            //This deletes the original room objects that are not pooled.
            for (int i = 0; i < pair.Value.Count; i++) {
                // Pooled originals are kept; only filters whose ship object has toPool false lose
                // their whole GameObject, which Object.Destroy removes at the end of the frame.
                if (pair.Value[i].meshFilter != null) {
                    if (!pair.Value[i].toPool) {
                        Object.Destroy(pair.Value[i].meshFilter.transform.gameObject);
                        if (sw.ElapsedMilliseconds > 0.1f && i > 0) {
                            everageTime = sw.ElapsedMilliseconds / i;
                        }
                        else {
                            everageTime = 0;
                        }
                        if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100)) {
                            sw.Stop();
                            sw.Reset();
                            sw.Start();
                            //Split the total work amongst the fram
                            yield return null;
                        }
                    }
                }
            }
            // A last budget check per tag group, averaged over the groups done so far via index.
            if (sw.ElapsedMilliseconds > 0.1f && index > 0) {
                everageTime = sw.ElapsedMilliseconds / index;
            }
            else {
                everageTime = 0;
            }
            if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100)) {
                sw.Stop();
                sw.Reset();
                sw.Start();
                //Split the total work amongst the fram
                yield return null;
            }
            index++;
        }
    }
    /// <summary>
    /// Batches meshes, placed by the matching transforms in t, so t needs at least as many entries
    /// as meshes, into meshes each kept under the vertex limit, and returns one Mesh per batch.
    /// With AddSubMesh, submeshes 0 and 1 of each mesh are added as two instances, and the mesh's
    /// vertex count is counted once for each.
    /// </summary>
    public static Mesh[] CombineMesh(List<Mesh> meshes, List<MeshFilter> t, bool AddSubMesh) {
        Dictionary<int, List<CombineInstance>> combineArray = new Dictionary<int, List<CombineInstance>>();
        int ver = 0;
        int index = 0;
        
        //Used to combine the meshes while maintaining there submesh structure
        for (int i = 0; i < meshes.Count; i++) {
            CombineInstance a = new CombineInstance();
            a.mesh = meshes[i];
            if (AddSubMesh) {
                for (int m = 0; m < 2; m++) {
                    ver += a.mesh.vertexCount;
                    a.subMeshIndex = m;
                    a.transform = t[i].transform.localToWorldMatrix;
                    // When the running total reaches the limit, a new batch starts, seeded with
                    // the vertex count of the instance that crossed it: 40000 then 30000 gives
                    // 70000 ≥ 65535, so the second instance opens batch 1 with a count of 30000.
                    if (ver >= vertexLimit) {
                        index++;
                        ver = a.mesh.vertexCount;
                    }
                    if (combineArray.ContainsKey(index)) {
                        combineArray[index].Add(a);
                    }
                    else {
                        combineArray.Add(index, new List<CombineInstance>() { a });
                    }
                }
            }
            else {
                a.subMeshIndex = 0;
                a.transform = t[i].transform.localToWorldMatrix;
                ver += a.mesh.vertexCount;
                if (ver >= vertexLimit) {
                    index++;
                    ver = a.mesh.vertexCount;
                }
                if (combineArray.ContainsKey(index)) {
                    combineArray[index].Add(a);
                }
                else {
                    combineArray.Add(index, new List<CombineInstance>() { a });
                }

            }
        }
        //Outputs the combined meshes into an array
        Mesh[] finalMeshes = new Mesh[combineArray.Count];
        int m1 = 0;
        foreach (KeyValuePair<int, List<CombineInstance>> val in combineArray) {
            finalMeshes[m1] = new Mesh();
            // The flag is passed as CombineMeshes' mergeSubMeshes argument: true merges the batch
            // into a single submesh, false keeps one submesh per instance.
            finalMeshes[m1].CombineMeshes(val.Value.ToArray(), AddSubMesh);
            finalMeshes[m1].RecalculateNormals();
            finalMeshes[m1].RecalculateBounds();
            m1++;
        }

        return finalMeshes; 
    }

    /// <summary>
    /// Splits a tag's filters into chunks keyed 0, 1, 2 and so on by running vertex count, the same
    /// rule as the list overload. Filters of 30000, 30000 and 10000 vertices give chunk 0 with the
    /// first two (60000) and chunk 1 with the third, since 70000 reaches the limit.
    /// </summary>
    static Dictionary<int, List<MeshFilter>> SplitMeshFiltersOnVertexCount(List<MeshFilterData> meshFilters) {
        Dictionary<int, List<MeshFilter>> finalMeshes = new Dictionary<int, List<MeshFilter>>();
        int ver = 0;
        int index = 0;

        //Splits meshes based on there vertex count. This prevents a single set of meshes to go above 65535, the unity vertex count limit
        for (int i = 0; i < meshFilters.Count; i++) {
            if (meshFilters[i].meshFilter != null) { 
                // A filter whose sharedMesh cannot be read is logged by name and still placed in
                // the current chunk.
                try {
                    ver += meshFilters[i].meshFilter.sharedMesh.vertexCount;
                }
                catch {
                    UnityEngine.Debug.LogError("stuk! " + meshFilters[i].meshFilter.name);
                }
                if (ver >= vertexLimit) {
                    index++;
                    ver = meshFilters[i].meshFilter.mesh.vertexCount;
                }
                if (finalMeshes.ContainsKey(index)) {
                    finalMeshes[index].Add(meshFilters[i].meshFilter);
                }
                else {
                    finalMeshes.Add(index, new List<MeshFilter>() { meshFilters[i].meshFilter });
                }
            }
        }
        return finalMeshes;
    }

    /// <summary>
    /// Builds one mesh with five submeshes from a chunk of filters, where submesh k of the result
    /// gathers submesh k of every source. The source sharedMesh assets are modified in place, so
    /// every other user of those assets also sees five submeshes afterwards.
    /// </summary>
    public static Mesh SeperateSubMeshes(List<MeshFilter> meshes) {
        Dictionary<int, List<CombineInstance>> finalMeshes = new Dictionary<int, List<CombineInstance>>();
        for (int i = 0; i < meshes.Count; i++) {
            int subMeshCount = meshes[i].sharedMesh.subMeshCount;
            //Sets the number of submeshes to 5. This ensures the mesh structure is consistent
            meshes[i].sharedMesh.subMeshCount = 5;
            // The switch uses the count read before the change: a source with 2 submeshes gets
            // padding in slots 2, 3 and 4, while counts of 0, or 5 and up, get none.
            switch (subMeshCount) {
                case 1: {
                        //If there are insufficent submeshes, add in new ones
                        meshes[i].sharedMesh.SetTriangles(new int[3], 1);
                        meshes[i].sharedMesh.SetTriangles(new int[3], 2);
                        meshes[i].sharedMesh.SetTriangles(new int[3], 3);
                        meshes[i].sharedMesh.SetTriangles(new int[3], 4);
                    }
                    break;
                case 2: {
                        meshes[i].sharedMesh.SetTriangles(new int[3], 2);
                        meshes[i].sharedMesh.SetTriangles(new int[3], 3);
                        meshes[i].sharedMesh.SetTriangles(new int[3], 4);
                    }
                    break;
                case 3: {
                        meshes[i].sharedMesh.SetTriangles(new int[3], 3);
                        meshes[i].sharedMesh.SetTriangles(new int[3], 4);
                    }
                    break;
                case 4: {
                        meshes[i].sharedMesh.SetTriangles(new int[3], 4);
                    }
                    break;
            }

            // Every source contributes one instance per submesh slot, keyed by slot number, so
            // keys 0 to 4 all exist whenever the chunk is non-empty.
            for (int j = 0; j < meshes[i].sharedMesh.subMeshCount; j++) {
                CombineInstance a = new CombineInstance();

                a.mesh = meshes[i].sharedMesh;
                a.subMeshIndex = j;
                a.transform = meshes[i].transform.localToWorldMatrix;

                if (finalMeshes.ContainsKey(j)) {
                    finalMeshes[j].Add(a);
                }
                else {
                    finalMeshes.Add(j, new List<CombineInstance>() { a });
                }
            }
        }
        //Combines the meshes and there submeshes together into a new mesh
        Mesh finalMesh = new Mesh();
        // Submesh 0 of all sources is combined straight into the result with CombineMeshes'
        // default merge, which also fills the vertex data; the other slots are then written as
        // triangle lists on top of it.
        finalMesh.CombineMeshes(finalMeshes[0].ToArray());
        finalMesh.subMeshCount = finalMeshes.Count;
        for (int i = 1; i < finalMeshes.Count; i++) {
            Mesh tempMesh = new Mesh();
            tempMesh.CombineMeshes(finalMeshes[i].ToArray());
            //Set the combined mesh's submeshes with the combined corrisponding submesh
            finalMesh.SetTriangles(tempMesh.triangles, i);
            // The temporary mesh is only needed for its triangle list and is destroyed right
            // after.
            Object.Destroy(tempMesh);
        }

        return finalMesh;
    }
}
