/*
 * Cuts draw calls by merging child meshes that share a main texture. Optimize groups each child
 * MeshFilter by texture instance ID and hides the originals. It builds one combined child object
 * for each group of two or more, using that group's first material and layer, and shows the meshes
 * that stood alone again. Calling Optimize again first destroys the combined objects from the last
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshOptimizer : MonoBehaviour {
  public List<GameObject> optimizedChildren = null;
  private List<GameObject> hiddenOriginals = new List<GameObject>();
  public void Start() {
    Optimize();
  }

  public void Optimize() {
    List<GameObject> oldChildren = null;
    if(optimizedChildren != null) {
      oldChildren = new List<GameObject>(optimizedChildren);
      ClearOptimizedChildren();
    } else {
      optimizedChildren = new List<GameObject>();
    }
    for(int i = 0; i < hiddenOriginals.Count; ++i) {
      if(hiddenOriginals[i] != null) {
        hiddenOriginals[i].SetActive( true );
      }
    }
    hiddenOriginals.Clear();
    
    
    MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
    Dictionary<int, CombineInfoList> dict = new Dictionary<int, CombineInfoList>();
    for(int i = 0; i < meshFilters.Length; ++i) {
      // The object itself and untextured children are skipped and stay visible.
      if(meshFilters[i].gameObject == this.gameObject || (oldChildren != null && oldChildren.Contains(meshFilters[i].gameObject))) {
        continue;
      }
      Material material = meshFilters[i].gameObject.renderer.material;

      Texture texture = material.mainTexture;
      if(texture == null) {
        continue;
      }
      int key = texture.GetInstanceID();

      CombineInfoList cinfo;
      if(dict.ContainsKey(key)) {
        cinfo = dict[key];
      } else {
        cinfo = new CombineInfoList(material, meshFilters[i].gameObject.transform.localScale, meshFilters[i].gameObject.layer);
        dict.Add(key, cinfo);
      }
      CombineInstance cit = new CombineInstance();
      cit.mesh = meshFilters[i].sharedMesh;
      cit.transform = meshFilters[i].transform.localToWorldMatrix;
      cinfo.list.Add(cit);

      // This is overwritten on every add, so it holds the last index. Only single-mesh groups read
      // it, and for them it is that mesh's index.
      cinfo.meshIndex = i;

      meshFilters[i].gameObject.SetActive( false );
      hiddenOriginals.Add( meshFilters[i].gameObject );
    }

    // If every filter got its own texture group nothing can be merged, so all are re-enabled and
    // the method stops.
    if(dict.Count == meshFilters.Length) {
      Debug.LogWarning("[MeshOptimizer] Not enough unique elements to combine!  Aborting.");
      hiddenOriginals.Clear();
      for(int i = 0; i < meshFilters.Length; ++i) {
        meshFilters[i].gameObject.SetActive( true );
      }
      return;
    }

    int index = 0;
    foreach(KeyValuePair<int,  CombineInfoList> cinfopair in dict) {
      if(cinfopair.Value.list.Count == 1) {//don't combine, just re-enable

        meshFilters[cinfopair.Value.meshIndex].gameObject.SetActive( true );
        hiddenOriginals.Remove( meshFilters[cinfopair.Value.meshIndex].gameObject );

      } else {
        GameObject parent = new GameObject("OptimizedMesh" + index);
        parent.layer = cinfopair.Value.layer;
        parent.transform.parent = gameObject.transform;
        MeshFilter meshFilter = parent.AddComponent<MeshFilter>();
        MeshRenderer renderer = parent.AddComponent<MeshRenderer>();
        renderer.castShadows = false;
        renderer.receiveShadows = false;
        Mesh mesh = new Mesh();
        // Vertices are baked into world space, and the new object starts at the world origin, so
        // the merged mesh lands where the originals were.
        mesh.CombineMeshes(cinfopair.Value.list.ToArray(), true, true);
        mesh.Optimize();
        meshFilter.mesh = mesh;
        parent.renderer.material = cinfopair.Value.mat;

        parent.SetActive( true );

        optimizedChildren.Add( parent );
        index++;
      }
      
    }
  }

  public void ClearOptimizedChildren() {
    while(optimizedChildren.Count > 0) {
      // Removes the head each time until the list is empty.
      UnityEngine.Object.Destroy(optimizedChildren[0]);
      optimizedChildren.RemoveAt(0);
    }
  }

  private class CombineInfoList {
    public List<CombineInstance> list = new List<CombineInstance>();
    public Material mat;
    public Vector3 scale = Vector3.zero;
    public int layer = LayerMask.NameToLayer( "Default" );
    
    public int meshIndex;

    public CombineInfoList(Material mat, Vector3 scale, int layer) {
      this.mat = mat;
      this.scale = scale;
      this.layer = layer;
    }
  }
}
