using UnityEngine;

public class NN_Script : MonoBehaviour
{
    // The ranges that a layer's weights and biases start in.
    public static float MinWeight = -1f;
    public static float MaxWeight = 1f;
    public static float MinBias = -1f;
    public static float MaxBias = 1f;
}
