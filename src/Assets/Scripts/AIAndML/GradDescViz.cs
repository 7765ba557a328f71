/*
 * Builds a loss-surface mesh under this object from a square grid of vertices held by the data
 * handler. It keeps roughly the ten newest surfaces as children, faded by age, and places a marker
 * for each descent step on the newest one, with a line back to the previous marker.
 * GenerateSurface must add a surface before UpdateGradient runs, because markers are parented to
 * the last child. previousPoint links successive markers until DeleteSurface clears both the
 * children and that link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GradDescViz : MonoBehaviour
{
    public DataHandler data;
    public NeuralNetworkVisualizer nn;
    public GameObject pointPrefab;
    public LineRenderer ConnectionPrefab;
    public Material SurfaceMat;
    Transform[][] points;
    GameObject previousPoint;

    MeshRenderer meshRenderer;
    MeshFilter meshFilter;

    public IEnumerator GenerateSurface()
    {
        if(data.LossVertices != null)
        {
        GameObject Surfaceobj = new GameObject();
        Surfaceobj.name = "Gradient Surface " + nn.currentEpoch;
        Surfaceobj.layer = 3;
        Surfaceobj.transform.position = transform.position;

       

        Surfaceobj.transform.parent = transform;

        // Adding a surface beyond ten removes the oldest; Destroy takes effect at frame end, so
        // the removed child is still counted in the fade pass below.
        if(transform.childCount > 10)
        {
            Destroy(transform.GetChild(0).gameObject);
        }


        meshFilter = Surfaceobj.AddComponent<MeshFilter>();
        meshRenderer = Surfaceobj.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = SurfaceMat;

        Mesh MeshObj = new Mesh();
        MeshObj.name = "Gradient Mesh " + nn.currentEpoch;
        MeshObj.vertices = data.LossVertices;

        // Vertices must form an N by N row-major grid: 9 vertices give N = 3, while 10 also give N
        // = 3 and fail this check.
        int GridSize = (int)Mathf.Sqrt(data.LossVertices.Length);
        if (GridSize * GridSize != data.LossVertices.Length)
        {
            Debug.LogError("Vertices count is not a perfect square. Ensure vertices form a square grid.");
            yield break;
        }

        List<int> triangles = new List<int>();

        for(int i = 0; i < GridSize - 1; i++)
        {
            for(int j = 0; j < GridSize -1; j++)
            {
                // Each grid cell becomes two triangles; for N = 3 and cell (0,0) the indices are
                // 0, 1, 3 and 1, 4, 3.
                int CurrentVertice = i * GridSize + j;

                int RightVertice = CurrentVertice + 1;

                int BottomVertice = (i + 1) * GridSize + j;
                
                int BottomRightVertice = BottomVertice + 1;

                triangles.Add(CurrentVertice);
                triangles.Add(RightVertice);
                triangles.Add(BottomVertice);

                triangles.Add(RightVertice);
                triangles.Add(BottomRightVertice);
                triangles.Add(BottomVertice);

            }
        }

        MeshObj.triangles = triangles.ToArray();

        Vector2[] UVs = new Vector2[data.LossVertices.Length];
        for(int i = 0; i < data.LossVertices.Length; i++)
        {
            // Texture coordinates come from each vertex's horizontal x and z, so loss height does
            // not affect them.
            UVs[i] = new Vector2(data.LossVertices[i].x, data.LossVertices[i].z);
        }
        MeshObj.uv = UVs;

        MeshObj.RecalculateNormals();
        MeshObj.RecalculateBounds();

        meshFilter.mesh = MeshObj;

        UpdateMaterialsOfObjects();
        }

        yield break;
    }

    /// <summary>
    /// Fades surfaces by age: with four children the oldest gets alpha 0.25 and the newest 1.0;
    /// every child needs a MeshRenderer.
    /// </summary>
    private void UpdateMaterialsOfObjects()
{
    for (int i = 0; i < this.transform.childCount; i++)
    {
        var meshRenderer = this.transform.GetChild(i).GetComponent<MeshRenderer>();
        meshRenderer.material.color = new Color(SurfaceMat.color.r, SurfaceMat.color.g, SurfaceMat.color.b, (float)(i + 1) / transform.childCount);
    }
}

    /// <summary>
    /// xz gives the weight pair and y the loss; the marker is placed in the newest surface's local
    /// space, while the line uses world positions so it can reach a marker under an older surface.
    /// </summary>
    public void UpdateGradient(float[] xz, float y)
    {
        Vector3 point = new Vector3(xz[0], y, xz[1]);
        GameObject obj = Instantiate(pointPrefab, transform.GetChild(transform.childCount-1));
        obj.transform.localPosition = point;
        if(previousPoint != null)
        {
            LineRenderer connection = Instantiate(ConnectionPrefab, transform.GetChild(transform.childCount-1));
            connection.SetPosition(0, obj.transform.position);
            connection.SetPosition(1, previousPoint.transform.position);
            connection.material.color = Color.red;
        }

        previousPoint = obj;
    }

    public void DeleteSurface()
    {
        foreach(Transform t in transform)
        {
            Destroy(t.gameObject);
        }

        previousPoint = null;
    }
}
