// The TicTacToe scene, built as its scene file would lay it out, and the clicks its buttons send.
using Meta.WitAi.TTS.Utilities;
using UnityEngine;
using UnityEngine.Video;

public partial class Host
{
    void BuildTicTacToe()
    {
        var canvas = Make("Canvas");
        var ui = canvas.AddComponent<TicUI>();
        var title = Text("MainTitle", canvas, "TIC TAC TOE");
        var status = Text("Status", canvas);
        var prompt = Text("Start game prompt", canvas, "Press START GAME: the AI plays X, you play O.");
        var ai = Btn("AI button", canvas);
        Text("AI button text", ai.gameObject);

        var board = Make("Board", canvas);
        var ticMgr = board.AddComponent<TicMgr>();
        // Nine boxes, each a button holding a TicBox and its "Square i" text. Because box is
        // declared inside the loop, each command's lambda moves on its own square.
        for (int i = 1; i <= 9; i++)
        {
            var square = Btn("Box " + i, board);
            var box = square.gameObject.AddComponent<TicBox>();
            box.inSquare = Text("Square " + i, square.gameObject);
            // Do tries the whole line first, so "box 5" matches this key exactly and reaches Box
            // 5's TicBox.
            On("box " + i, square, _ => ticMgr.onMoveClick(box));
        }
        On("ai", ai, _ => ticMgr.onAImoveClick());
        On("restart", Btn("Restart", canvas), _ => ticMgr.StartfromScratch());
        var back = Btn("Back to training", canvas);
        On("back", back, _ => ui.GoBackToTraining());

        var openLeft = Btn("Open left", canvas);
        var left = Make("LeftPanel", canvas);
        Text("How the AI learnt", left, "The AI learnt from batches of played games, and plays X.");
        // Both the open and the close command pass the opener button's object to TicUI.
        On("open left", openLeft, _ => ui.openLeftPanel(openLeft.gameObject));
        On("close left", Btn("Close left", left), _ => ui.closeLeftPanel(openLeft.gameObject));

        var openRight1 = Btn("Open right1", canvas);
        var openRight2 = Btn("Open right2", canvas);
        var rightPanels = Make("RightPanels", canvas);
        var right1 = Make("RightPanel1", rightPanels);
        var right2 = Make("RightPanel2", rightPanels);
        On("open right1", openRight1, _ => ui.openRightPanel1());
        On("open right2", openRight2, _ => ui.openRightPanel2());
        On("close right1", Btn("Close right1", right1), _ => ui.closeRightPanel1());
        On("close right2", Btn("Close right2", right2), _ => ui.closeRightPanel2());

        // The batch text, the three batch buttons and the batch video all sit in RightPanel1, so
        // they show only while it is active, and clicks on them are refused otherwise.
        var batchText = Text("Batch", right1);
        var startBatches = Btn("Batches", right1);
        var prev = Btn("Previous batch", right1);
        var next = Btn("Next batch", right1);
        On("batches", startBatches, _ => ui.StartTraining());
        On("prev", prev, _ => ui.PreviousBatch());
        On("next", next, _ => ui.nextBatch());
        var anim = Btn("Flow animation", right2);
        Text("Flow animation text", anim.gameObject);
        On("anim", anim, _ => ui.StartAnim());

        // The error and hideerror commands go to TicUI.ShowErrorMsg and HideTestText; errorText
        // and the box reach TicUI as testText and testTextBox.
        var errorBox = Make("Error box", canvas);
        var errorText = Text("Error", errorBox);
        // Added without On, so it works whatever is shown. The message is the rest of the line:
        // "error no server" passes "no server".
        commands["error"] = message => ui.ShowErrorMsg(message);
        On("hideerror", Btn("Hide error", errorBox), _ => ui.HideTestText());

        var bot = Make("Chat bot", canvas);
        var chatPanel = Make("Chat panel", bot);
        // The chat panel starts hidden, so hidechat is refused until something activates it.
        chatPanel.SetActive(false);
        // The video clips are named because Show prints a playing video's clip name when it has no
        // url.
        var chatBot = Set(bot.AddComponent<AIChatBotMgr>(), new
        {
            messageText = Text("Chat", chatPanel),
            tm = ticMgr,
            role = "a tic-tac-toe coach",
            knowledgeBase = "tic-tac-toe: the board lists squares 1 to 9, 1 is X, -1 is O and 0 is free",
            MessagePostfix = "Say which squares each player holds",
            apiUrl = server + "/chat/",
            floatingClipVideo = new VideoClip { name = "floating" },
            speakingClipVideo = new VideoClip { name = "speaking" },
            _vp = bot.AddComponent<VideoPlayer>(),
            _speaker = bot.AddComponent<TTSSpeaker>(),
            _speakerSource = bot.AddComponent<AudioSource>(),
        });
        On("hidechat", Btn("Hide chat", chatPanel), _ => chatBot.HideChatPanel());

        // Like every Set here, this runs before the scene's first Frame, so TicMgr has its
        // references by the time its Awake and Start run.
        Set(ticMgr, new { StartGamePrompt = prompt.gameObject, AIBtn = ai, ticUI = ui, chatBotMgr = chatBot, moveServerUrl = server + "/tictactoe/getNextMove" });
        Set(ui, new
        {
            LeftPanel = left,
            RightPanel1 = right1,
            RightPanel2 = right2,
            RightBtn1 = openRight1.gameObject,
            RightBtn2 = openRight2.gameObject,
            BackToTrainingBtn = back.gameObject,
            MainTitle = title.gameObject,
            statusText = status,
            testTextBox = errorBox,
            testText = errorText,
            BatchText = batchText,
            startBtn = startBatches,
            prevBtn = prev,
            nextBtn = next,
            vp1 = Video("Batch video", right1),
            vp2 = Video("Flow video", right2),
            ticmgr = ticMgr,
            StartAnimBtn = anim,
        });
    }

    /// <summary>
    /// Adds a VideoPlayer beside the VidPlayer it returns; Show reports that player's playing or
    /// stopped state.
    /// </summary>
    VidPlayer Video(string name, GameObject parent)
    {
        var g = Make(name, parent);
        g.AddComponent<VideoPlayer>();
        return g.AddComponent<VidPlayer>();
    }
}
