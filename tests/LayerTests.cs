/*
 * Checks Layer's construction and forward pass against the real Layer.compute shader, read from
 * the test output directory, with no scene or server involved.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LayerTests
{
    static ComputeShader Shader() =>
        new ComputeShader(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Scripts", "AIAndML", "Layer.compute")));

    [Fact]
    public void Each_neuron_gets_a_weight_per_previous_neuron_and_a_bias_within_the_ranges()
    {
        // Built with 5 and 3, the layer must hold at index 0 five weight lists of three weights
        // each, with every weight and bias inside NN_Script's static ranges.
        var layer = new Layer(Activation.Relu, 5, 3, 0, 2, Shader());

        Assert.Equal(5, layer.NeuronsWeights[0].Count);
        Assert.All(layer.NeuronsWeights[0], w => Assert.Equal(3, w.Count));
        Assert.All(layer.NeuronsWeights[0].SelectMany(w => w), w => Assert.InRange(w, NN_Script.MinWeight, NN_Script.MaxWeight));
        Assert.All(layer.NeuronsBiases[0], b => Assert.InRange(b, NN_Script.MinBias, NN_Script.MaxBias));
    }

    /// <summary>
    /// ReLU outputs may be anything from 0 up, while sigmoid outputs stay within 0 to 1; both cases
    /// feed three inputs to a 16-neuron layer.
    /// </summary>
    [Theory]
    [InlineData(Activation.Relu, 0, double.MaxValue)]
    [InlineData(Activation.Sigmoid, 0, 1)]
    public void The_forward_pass_runs_the_compute_shader_and_applies_the_activation(Activation fn, double min, double max)
    {
        var layer = new Layer(fn, 16, 3, 0, 1, Shader());

        var outputs = layer.ForwardInLayer(0, 0, new double[] { 0.5, -1, 2 }, fn);

        Assert.Equal(16, outputs.Length);
        Assert.All(outputs, o => Assert.InRange(o, min, max));
    }
}
