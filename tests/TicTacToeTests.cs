/*
 * Plays TicTacToe through the host's commands against the stub servers. Their move server always
 * takes the first empty square, and their chat server lists the squares each side holds, so every
 * AI move and chat reply can be predicted. The tests cover wins, losses and locked squares, chat
 * replies, side panels, the error box, the batch and flow videos, and the way back to training.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class TicTacToeTests : SceneTest
{
    public TicTacToeTests() : base("TicTacToe") { }

    [Fact]
    public void The_AI_wins_with_a_row_and_every_square_is_locked()
    {
        Do("ai");
        // X takes square 1, the first empty one. After O plays 5 the AI answers on its own with 2,
        // then with 3 after O plays 9, which completes the top row.
        WaitFor("Square 1: X");
        Do("box 5");
        Assert.DoesNotContain("Square 9", Do("box 9")); // not the person's turn while the AI's move is on its way
        WaitFor("Square 2: X");
        Do("box 9");
        var screen = WaitFor("Status: AI WON");

        Assert.Contains("Status: AI WON", screen);
        Assert.Contains("Square 3: X", screen);
        Assert.DoesNotContain("[Box", screen);
        Assert.DoesNotContain("[AI button]", screen);
    }

    [Fact]
    public void The_person_wins_with_a_diagonal_of_O()
    {
        // Trace: X 1, O 5, X 2, O 3, X 4 (the first square still empty), then O on 7 completes the
        // 3-5-7 diagonal. The loss shows in this Do's own screen, with no waiting.
        Do("ai");
        WaitFor("Square 1: X");
        Do("box 5");
        WaitFor("Square 2: X");
        Do("box 3");
        WaitFor("Square 4: X");
        var screen = Do("box 7");

        Assert.Contains("Status: AI LOST", screen);
        Assert.DoesNotContain("[Box", screen);
    }

    [Fact]
    public void After_each_AI_move_the_chat_bot_answers_about_the_board()
    {
        // With 0 seconds, WaitFor just returns the current screen, so neither the screen before
        // the AI's click nor the one after it may show a chat line yet.
        var screen = WaitFor("Chat: ", 0) + Do("ai");
        Assert.DoesNotContain("Chat: ", screen);

        screen = WaitFor("Chat: X holds squares 1 and O holds no square");
        // Show writes each newline as a backslash followed by n, hence the escaped text.
        Assert.Contains("AI button text: YOUR\\nMove", screen);

        Do("box 5");
        Assert.Contains("AI button text: AI\\nMOVE", host.Show());
        screen = WaitFor("Chat: X holds squares 1, 2 and O holds squares 5");
        // Nine squares less X on 1 and 2 and O on 5 leaves 6 free.
        Assert.Contains("Chat: X holds squares 1, 2 and O holds squares 5; 6 are free.", screen);

        Assert.DoesNotContain("Chat: ", Do("hidechat"));
    }

    [Fact]
    public void Side_panels_and_the_error_box_open_and_close()
    {
        var screen = Do("open left");
        Assert.Contains("How the AI learnt", screen);
        Assert.DoesNotContain("MainTitle", screen);
        Assert.DoesNotContain("[Back to training]", screen);
        Assert.DoesNotContain("[Open left]", screen);
        screen = Do("close left");
        Assert.DoesNotContain("How the AI learnt", screen);
        Assert.Contains("MainTitle: TIC TAC TOE", screen);
        Assert.Contains("[Back to training]", screen);
        Assert.Contains("[Open left]", screen);

        // While open, each right panel shows its own content and hides both open buttons and the
        // title; closing it brings them back.
        foreach (var (panel, content) in new[] { ("right1", "[Batches]"), ("right2", "[Flow animation]") })
        {
            screen = Do("open " + panel);
            Assert.Contains(content, screen);
            Assert.DoesNotContain("[Open right", screen);
            Assert.DoesNotContain("MainTitle", screen);
            screen = Do("close " + panel);
            Assert.DoesNotContain(content, screen);
            Assert.Contains("[Open right1]", screen);
            Assert.Contains("[Open right2]", screen);
            Assert.Contains("MainTitle: TIC TAC TOE", screen);
        }

        Assert.Contains("Error: the move server is down", Do("error the move server is down"));
        Assert.DoesNotContain("Error:", Do("hideerror"));
    }

    [Fact]
    public void The_batch_videos_step_from_0_to_3_5_and_back_and_the_flow_animation_starts_and_stops()
    {
        var video = Path.Combine(Application.streamingAssetsPath, "TTT_b");
        var screen = Do("open right1", "batches");
        Assert.Contains("Batch: BATCH 0\n", screen);
        Assert.Contains($"Batch video: playing {video}0.mp4", screen);
        Assert.DoesNotContain("[Previous batch]", screen);

        var culture = CultureInfo.CurrentCulture;
        // A culture whose decimal separator is a comma, restored in finally, checks that the video
        // file name still uses a point.
        CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = "," } };
        try { screen = Do("next"); } finally { CultureInfo.CurrentCulture = culture; }
        Assert.Contains($"Batch video: playing {video}0.5.mp4", screen);

        // Steps are 0.5. The first next reached 0.5, and six more reach 3.5, where Next batch is
        // gone. One prev gives 3, and six more get back to 0.
        for (int i = 0; i < 6; i++) screen = Do("next");
        Assert.Contains("Batch: BATCH 3.5", screen);
        Assert.Contains($"Batch video: playing {video}3.5.mp4", screen);
        Assert.DoesNotContain("[Next batch]", screen);

        Assert.Contains("[Next batch]", Do("prev"));
        for (int i = 0; i < 6; i++) screen = Do("prev");
        Assert.Contains("Batch: BATCH 0\n", screen);
        Assert.Contains($"Batch video: playing {video}0.mp4", screen);
        Assert.DoesNotContain("[Previous batch]", screen);

        screen = Do("close right1", "open right2", "anim");
        Assert.Contains("Flow video: playing " + Path.Combine(Application.streamingAssetsPath, "TTT-flow.mp4"), screen);
        Assert.Contains("Flow animation text: Stop", screen);
        screen = Do("anim");
        Assert.Contains("Flow video: stopped", screen);
        Assert.Contains("Flow animation text: Start", screen);
    }

    [Fact]
    public void Back_asks_for_the_training_scene()
    {
        Do("back");
        Assert.Equal("T5_Scene", host.Scene);
    }
}
