/*
 * Runs T5_Scene through the host's commands against the stub training server. One test does a full
 * two-epoch run, then stop and play; one feeds the surface mesher hand-set vertices; one checks
 * the layout and the camera scroll.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class T5SceneTests : SceneTest
{
    public T5SceneTests() : base("T5_Scene") { }

    [Fact]
    public void A_two_epoch_run_draws_the_network_loss_and_surfaces_then_stop_clears_it_and_play_loads_the_game()
    {
        Do("dashboard", "epochs 2", "start 0.5 -0.5");
        // Everything asserted below is read from the screen at the moment [Play game] first shows,
        // within 30 seconds, so the run must already read 2/2 by then.
        var screen = WaitFor("[Play game]", 30);
        var run = host.Find<DataHandler>().uuid;
        using var http = new HttpClient();
        // The stub server keeps a run's epochs under its uuid, numbered from 1, so this fetches
        // the loss that the scene should be showing.
        var epoch2 = JsonConvert.DeserializeObject<DataHandler.EpochData>(http.GetStringAsync($"{server}/train/{run}/2").Result);

        Assert.Contains($"Loss: loss: {epoch2.trainingLoss}\n", screen);
        Assert.Contains("Progress: 2/2 epochs", screen);
        Assert.Contains("Epochs slider: 2 (locked)", screen);
        Assert.Contains("nodes: 157, lines: 2258, graph points: 2, surfaces: 2", screen);
        var gd = host.Find<GradDescViz>().transform;
        var surface = gd.GetChild(gd.childCount - 1);
        // The stub sends resolution x resolution vertices per epoch, so 100 vertices means that
        // the scene asked for a resolution of 10.
        Assert.Equal(10 * 10, surface.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Contains(surface.Cast<Transform>(), t => t.gameObject.name == "Path point(Clone)");

        screen = Do("stop", "wait 0.5");
        Assert.Contains("nodes: 0, lines: 0, graph points: 0, surfaces: 0", screen);
        Assert.DoesNotContain("Loss:", screen);
        Assert.Contains("Epochs slider: 2\n", screen);
        Assert.Contains("[Start]", screen);
        // Stop also removes the run on the server, so even epoch 1 now answers 404.
        Assert.Equal(HttpStatusCode.NotFound, http.GetAsync($"{server}/train/{run}/1").Result.StatusCode);

        Do("play");
        Assert.Equal("TicTacToe", host.Scene);
    }

    [Fact]
    public void A_loss_surface_is_meshed_only_when_its_vertices_form_a_square_grid()
    {
        var data = host.Find<DataHandler>();
        var gd = host.Find<GradDescViz>();

        data.LossVertices = new Vector3[3];
        gd.StartCoroutine(gd.GenerateSurface());
        // Three vertices make no square grid, so the first surface child gets no mesh. Four make a
        // 2x2 grid, meshed as the two triangles of one quad.
        Assert.Null(gd.transform.GetChild(0).GetComponent<MeshFilter>().mesh);

        data.LossVertices = new Vector3[4];
        gd.StartCoroutine(gd.GenerateSurface());
        Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, gd.transform.GetChild(1).GetComponent<MeshFilter>().mesh.triangles);
    }

    [Fact]
    public void Layout_places_each_layers_nodes_in_the_display_panel_and_scroll_moves_the_camera()
    {
        // 45 is 9 + 16 + 16 + 4, the child counts of the four layers checked below.
        Assert.Contains("nodes: 45,", Do("layout"));
        var display = host.Find<UI_Manager>().transform.Cast<Transform>().Single(t => t.gameObject.name == "Display panel");
        Assert.Equal(new[] { 9, 16, 16, 4 }, display.Cast<Transform>().Select(layer => layer.childCount));

        var height = Camera.main.transform.position.y;
        Do("scroll 0.5");
        Assert.Equal(height + 5, Camera.main.transform.position.y);
    }
}
