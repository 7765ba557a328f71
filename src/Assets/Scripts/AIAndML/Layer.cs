/*
 * Holds one dense layer: random weights and biases created at construction, and a forward pass
 * that evaluates each neuron on the GPU and stores activated outputs per data sample. Weights are
 * nested as epoch, neuron, input and biases as epoch, neuron, and construction fills only epoch
 * index 0. outputVals keeps one row per sample, which ForwardInLayer overwrites and returns.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;

[Serializable]
public class Layer
{
    [SerializeField] NN_Script NN_Script;
    [HideInInspector] public Activation ActivationFn;
    [HideInInspector] public int NoOfNeurons;
    /// <summary>
    /// Index order is epoch, then neuron, then one weight per neuron of the previous layer.
    /// </summary>
    [HideInInspector] public List<List<List<double>>> NeuronsWeights;
    [HideInInspector] public List<List<double>> NeuronsBiases;
    [HideInInspector] public double[][] outputVals;




    ComputeShader shader;
    int kernelID;
    int InputLength;

    ComputeBuffer layerWeights;
    ComputeBuffer layerInputs;
    ComputeBuffer NeuronOutputs;





    /// <summary>
    /// Seeds the epoch-0 lists before InitiateLayer runs, since it appends to index 0.
    /// </summary>
    public Layer(Activation _actFn, int _NoOfNeurons, int _previousLayers, int epoch, int dataSize, ComputeShader _cs)
    {
        ActivationFn = _actFn;
        NoOfNeurons = _NoOfNeurons;
        NeuronsWeights = new List<List<List<double>>>();
        NeuronsWeights.Add(new List<List<double>>());
        NeuronsBiases = new List<List<double>>();
        NeuronsBiases.Add(new List<double>());
        shader = _cs;

        InitiateLayer(NoOfNeurons, _previousLayers, epoch, dataSize);

    }


    public void InitiateLayer(int NoOfNeurons, int previousLayersNeurons, int epoch, int dataSize)
    {
        for (int i = 0; i < NoOfNeurons; i++)
        {
            List<double> w = new List<double>();
            for (int j = 0; j < previousLayersNeurons; j++)
            {
                // Weight and bias bounds come from the serialized NN_Script reference.
                w.Add(UnityEngine.Random.Range(NN_Script.MinWeight, NN_Script.MaxWeight));
            }
            float b = UnityEngine.Random.Range(NN_Script.MinBias, NN_Script.MaxBias);

            NeuronsWeights[0].Add(w);
            NeuronsBiases[0].Add(b);

        }

        outputVals = new double[dataSize][];
        // Each iteration allocates its own row, so the parallel writes never touch the same slot.
        Parallel.For(0, dataSize, i =>
        {
            outputVals[i] = new double[NoOfNeurons];
        });
    }

    // Optimized forward pass using GPU acceleration
    public double[] ForwardInLayer(int epoch, int dataIndex, double[] InputValues, Activation actFn)
    {
        // Three GPU buffers are created, filled, dispatched and released for each neuron; GetData
        // blocks until the kernel finishes, so each neuron's result is read before the next one
        // starts.
        kernelID = shader.FindKernel("CSMain");

        List<List<double>> oneEpoch = NeuronsWeights[epoch];

        for (int i = 0; i < oneEpoch.Count; i++)
        {
            double total = 0.0;

            layerInputs = new ComputeBuffer(InputValues.Length, sizeof(double));
            layerWeights = new ComputeBuffer(oneEpoch[i].Count, sizeof(double));
            NeuronOutputs = new ComputeBuffer(1, sizeof(float));


            layerInputs.SetData(InputValues);
            layerWeights.SetData(oneEpoch[i]);

            shader.SetBuffer(kernelID, "LayerInputs", layerInputs);
            shader.SetBuffer(kernelID, "LayerWeights", layerWeights);
            shader.SetBuffer(kernelID, "NeuronOutputArray", NeuronOutputs);

            shader.SetInt("InputLength", InputValues.Length);

            // With 100 inputs this dispatches ceil(100 / 64) = 2 groups.
            int threadGroups = Mathf.CeilToInt(InputValues.Length / 64f); // for every 64 indexes a thread would be assigned
            shader.Dispatch(kernelID, threadGroups, 1, 1);

            float[] neuronOutput = new float[1];
            NeuronOutputs.GetData(neuronOutput);
            // Only the first float of the output buffer is read back; the neuron's bias for the
            // same epoch is then added.
            total = neuronOutput[0];

            total += NeuronsBiases[epoch][i];

            // Apply activation function
            if (actFn == Activation.Relu)
            {
                // The actFn argument picks the activation, not the ActivationFn field; any value
                // other than Relu or Sigmoid leaves the sum unchanged.
                outputVals[dataIndex][i] = ReLU(total);
            }
            else if (actFn == Activation.Sigmoid)
            {
                outputVals[dataIndex][i] = Sigmoid(total);
            }
            else
            {
                outputVals[dataIndex][i] = total;
            }

            layerWeights.Release();
            layerInputs.Release();
            NeuronOutputs.Release();

            Debug.Log("Output of neuron no. " + i + ": " + outputVals[dataIndex][i]);
        }

        // The returned array is the stored row itself, so a later call with the same dataIndex
        // changes it.
        return outputVals[dataIndex];
    }

    /// <summary>
    /// Sigmoid maps 0 to 0.5; ReLU maps -2 to 0 and keeps 3 as 3.
    /// </summary>
    double Sigmoid(double num) => 1.0 / (1.0 + System.Math.Exp(-num));
    double ReLU(double num) => System.Math.Max(0.0, num);
}
