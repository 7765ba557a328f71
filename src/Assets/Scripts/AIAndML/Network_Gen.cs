/*
 * Lays out node objects for a network diagram under a display panel, one child object per layer,
 * with layers spaced along x and nodes stepping down z. Update also moves the main camera along y
 * with the scroll wheel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Network_Gen : MonoBehaviour
{
    [SerializeField][Range(0,100)] float GapBetweenNodes;
    [SerializeField][Range(0, 100)] float GapBetweenLayers;
    Vector3 CursorPos;
    List<List<GameObject>> nodes = new List<List<GameObject>>();

    GameObject cam;

    [SerializeField] GameObject NodeObj;
    [SerializeField] Transform Displaypanel;


    [Header("Hyper parameters")]
    int numOfLayers;  // including inputs and outputs

    [SerializeField] int[] LayerSizes;  // it contains size of each layer

    [SerializeField] float multiplier;

    private void Start()
    {
        cam = Camera.main.gameObject;
    }
    private void Update()
    {
        // Each frame the camera moves along y by the scroll axis times multiplier; cam is set in
        // Start.
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");
        cam.transform.position += new Vector3(0, scrollInput*multiplier, 0);
    }

    public void GenerateNetwork(List<Layer> network)
    {
        numOfLayers = LayerSizes.Length;
        // The starting x centres the layers before each layer adds GapBetweenLayers: two layers
        // with a gap of 10 start at -19.5, giving layer x values of -9.5 and 0.5.
        if (numOfLayers % 2 == 0) CursorPos = new Vector3(-(numOfLayers * GapBetweenLayers / 2) - GapBetweenLayers + 0.5f, CursorPos.y, CursorPos.z);
        else CursorPos = new Vector3(-(numOfLayers * GapBetweenLayers / 2) - GapBetweenLayers, CursorPos.y, CursorPos.z);



        for (int i=0;i<numOfLayers;i++)
        {
            // nodes gains one list per layer on every call and is not cleared here.
            nodes.Add(new List<GameObject>());
            GameObject LayerObj = new GameObject("layer " + (i + 1));
            LayerObj.transform.parent = Displaypanel;
            LayerObj.AddComponent<RectTransform>();
            LayerObj.GetComponent<RectTransform>().localPosition = Vector3.zero;
            // z starts half a layer's height up and each node steps GapBetweenNodes down: three
            // nodes with a gap of 2 start at 3 and land at 1, -1 and -3.
            if (LayerSizes[i] % 2 == 0) CursorPos = new Vector3(CursorPos.x, 0, ((LayerSizes[i] / 2)) * GapBetweenNodes)+new Vector3(GapBetweenLayers,0,0); 
            else CursorPos = new Vector3(CursorPos.x, 0, ((LayerSizes[i] / 2) + 0.5f) * GapBetweenNodes) + new Vector3(GapBetweenLayers, 0, 0); 
            for (int j = 0; j < LayerSizes[i]; j++)
            {
                CursorPos += new Vector3(0, 0, -GapBetweenNodes);
                GameObject node = Instantiate(NodeObj, CursorPos, Quaternion.Euler(90, 0, 0),LayerObj.transform);
                // The local position is set again so the node sits at CursorPos relative to its
                // layer object.
                node.GetComponent<RectTransform>().localPosition = CursorPos;
                nodes[i].Add(node);
            }
        }
    }

    private void GenNetwork()
    {
        numOfLayers = LayerSizes.Length;
        CursorPos = new Vector3(-2.7f, 0, 2.7f);
        for (int i = 0; i < numOfLayers; i++)
        {
            nodes.Add(new List<GameObject>());
        }
    }
}
