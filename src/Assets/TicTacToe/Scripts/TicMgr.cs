/*
 * Runs a tic-tac-toe board whose squares are the child objects of this transform: the player
 * places O and a remote move server places X. The board is kept in currentConfig as nine cells, 1
 * for X, -1 for O and 0 for empty, rebuilt by MakeArray from the square labels. movesLeft controls
 * the turns: Update sets currentPlayer from its parity, and it starts at 9 so the server opens
 * once the AI button is pressed. After each player click the board is checked, and one second
 * later SendConfig sends it as a GET query. getRequest parses the reply, UpdateGrid draws the
 * server's square and checks again, and the board is then passed to AIChatBotMgr.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TicMgr : MonoBehaviour
{
    /// <summary>
    /// The board as comma-separated cell values, built by SendConfig for the query string.
    /// </summary>
    [HideInInspector] public string sendString;
    /// <summary>
    /// TicUI uses these colours too: blue for O squares and the Start state, red for X squares and
    /// the Stop state.
    /// </summary>
    [HideInInspector] public Color blueClr = new Color(.78f, .94f, 1);
    [HideInInspector] public Color redClr = new Color(1f, .53f, .53f);
    [SerializeField] private GameObject StartGamePrompt;
    [SerializeField] private Button AIBtn;

    /// <summary>
    /// Zero-based squares returned by the server, in order. UpdateGrid always draws the last one.
    /// </summary>
    List<int> receivedMoves;
    /// <summary>
    /// Cells run three per row in child order: 0-2 is the top row and 0,3,6 is the left column, as
    /// CheckConfig's triples show.
    /// </summary>
    int[] currentConfig;
    int currentPlayer;
    /// <summary>
    /// 9 means the game has not started. It drops by one for each mark placed, and an even value
    /// means it is the player's turn.
    /// </summary>
    int movesLeft;
    
    /// <summary>
    /// 0 while there is no winner, otherwise the winning mark (1 or -1). Only StartfromScratch
    /// resets it.
    /// </summary>
    int currentResult;

    [SerializeField] private TicUI ticUI;
    [SerializeField] private AIChatBotMgr chatBotMgr;
    [SerializeField] private string moveServerUrl = "http://203.0.113.10:80/tictactoe/getNextMove";

    void Start()
    {
        StartfromScratch();
    }

    /// <summary>
    /// Example: after the server's opening move movesLeft is 8, which is even, so the AI button is
    /// disabled, reads "YOUR\nMove", and currentPlayer becomes -1. At 7 the button reads "AI\nMOVE"
    /// and currentPlayer is 1.
    /// </summary>
    public void Update()
    {
        if (movesLeft % 2 == 0)
        {
            AIBtn.interactable = false;
            AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "YOUR\nMove";
            currentPlayer = -1;
        }
        else
        {
            if (movesLeft != 9)
            {
                AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "AI\nMOVE";
            }
            currentPlayer = 1;
        }

        if (movesLeft >= 9)
        {
            StartGamePrompt.SetActive(true);
            AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "START\nGAME";
        }
        else
        {
            StartGamePrompt.SetActive(false);
        }
    }

    /// <summary>
    /// Wired to the square buttons. Clicks are ignored unless currentPlayer is -1, the player's
    /// turn.
    /// </summary>
    public void onMoveClick(TicBox tb)
    {
        if (currentPlayer != -1) return;
        movesLeft--;
        if (currentPlayer == -1)
        {
            tb.inSquare.text = "O";
            tb.gameObject.GetComponent<Image>().color = blueClr;
        }
        else
        {
            tb.inSquare.text = "X";
            tb.gameObject.GetComponent<Image>().color = redClr;
        }
        // Disabling the button stops the square from being chosen again.
        tb.gameObject.GetComponent<Button>().interactable = false;
        MakeArray();
        // 0 means the game goes on. Invoke finds SendConfig by name, so renaming that method would
        // silently stop the server's reply move.
        if (CheckConfig() == 0)
        {
            Debug.Log("We go on");
            Invoke("SendConfig", 1f);
        }
    }

    public void onAImoveClick()
    {
        AIBtn.interactable = false;
        SendConfig();
    }
    /// <summary>
    /// Reads the square labels in child order into currentConfig. More than nine children would
    /// index past the nine-cell array.
    /// </summary>
    int[] MakeArray()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).GetComponent<TicBox>().inSquare.text == "X")
                currentConfig[i] = 1;
            else if (transform.GetChild(i).GetComponent<TicBox>().inSquare.text == "O")
                currentConfig[i] = -1;
            else
                currentConfig[i] = 0;
        }
        return currentConfig;
    }

    /// <summary>
    /// Tests three rows, three columns and two diagonals. Any equal, non-empty triple sets
    /// currentResult to that mark. It returns 1 for a win, -1 for a draw (no winner and movesLeft
    /// 0) and 0 to continue, and both endings call FinishGame. Example: [1,1,1,-1,-1,0,0,0,0]
    /// matches the top row, currentResult becomes 1, and the status reads "AI WON".
    /// </summary>
    int CheckConfig()
    {
        Debug.Log("Checking");
        if (currentConfig[0] != 0 && currentConfig[0] == currentConfig[1] && currentConfig[1] == currentConfig[2])
            currentResult = currentConfig[0];
        if (currentConfig[3] != 0 && currentConfig[3] == currentConfig[4] && currentConfig[4] == currentConfig[5])
            currentResult= currentConfig[3];
        if (currentConfig[6] != 0 && currentConfig[6] == currentConfig[7] && currentConfig[7] == currentConfig[8])
            currentResult = currentConfig[6];
        if (currentConfig[0] != 0 && currentConfig[0] == currentConfig[3] && currentConfig[3] == currentConfig[6])
            currentResult = currentConfig[0];
        if (currentConfig[1] != 0 && currentConfig[1] == currentConfig[4] && currentConfig[4] == currentConfig[7])
            currentResult = currentConfig[1];
        if (currentConfig[2] != 0 && currentConfig[2] == currentConfig[5] && currentConfig[5] == currentConfig[8])
            currentResult =currentConfig[2];
        if (currentConfig[0] != 0 && currentConfig[0] == currentConfig[4] && currentConfig[4] == currentConfig[8])
            currentResult = currentConfig[0];
        if (currentConfig[2] != 0 && currentConfig[2] == currentConfig[4] && currentConfig[4] == currentConfig[6])
            currentResult = currentConfig[2];
        if (currentResult == 0)
        {
            if (movesLeft == 0) 
            {
                FinishGame();
                return -1;
            }
            return 0;
        }
        else
        {
            FinishGame();
            return 1;
        }
    }
    /// <summary>
    /// Each value gets a leading comma, then the first character is dropped. Example:
    /// [0,1,-1,0,0,0,0,0,0] becomes ",0,1,-1,..." and then "0,1,-1,0,0,0,0,0,0". firstmove is True
    /// only on the empty board, when movesLeft is 9.
    /// </summary>
    void SendConfig()
    {
        sendString = "";
        for (int i = 0; i < currentConfig.Length; i++)
        {
            sendString += "," + currentConfig[i].ToString();
        }

        sendString = sendString.Substring(1);
        
        if (movesLeft == 9)
        {
            StartCoroutine(getRequest(moveServerUrl + "?board=" + sendString +"&firstmove=True"));
        }
        else
        {
            StartCoroutine(getRequest(moveServerUrl + "?board=" + sendString +"&firstmove=False"));
        }
    }
        
    
    /// <summary>
    /// Only ConnectionError counts as a failure here. Any other result goes on to parsing.
    /// </summary>
    System.Collections.IEnumerator getRequest(string uri)
    {
        Debug.Log("Into the message sender");
        using (UnityEngine.Networking.UnityWebRequest uwr = UnityEngine.Networking.UnityWebRequest.Get(uri))
        {
            yield return uwr.SendWebRequest();

            if (uwr.result == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log("Error While Sending: " + uwr.error);
            }
            else
            {
                // The character three from the end of the body is read as a one-based square. If
                // it is '5', x is 5 and square index 4, the centre, is taken. A non-digit makes
                // int.Parse throw, which ends the coroutine before the chat bot is asked.
                int x = int.Parse(uwr.downloadHandler.text[uwr.downloadHandler.text.Length - 3].ToString());
                Debug.Log("Received: " + (x-1).ToString());
                receivedMoves.Add(x-1);
                currentConfig[x-1] = currentPlayer;
                UpdateGrid();
            }
            // Runs after every request, including a connection error, and sends the board joined
            // by commas.
            chatBotMgr.OnMoveAskBot(string.Join(",",currentConfig));
           
        }
    }

    void UpdateGrid()
    {
        Debug.Log("Changed " + 
                  receivedMoves[receivedMoves.Count - 1].ToString() + " : [ " 
                                                                    + currentConfig[0].ToString() + " " 
                                                                    + currentConfig[1].ToString() + " " 
                                                                    + currentConfig[2].ToString() + " "
                                                                    + currentConfig[3].ToString() + " "
                                                                    + currentConfig[4].ToString() + " "
                                                                    + currentConfig[5].ToString() + " "
                                                                    + currentConfig[6].ToString() + " "
                                                                    + currentConfig[7].ToString() + " "
                                                                    + currentConfig[8].ToString() + " ]");
        // Reaching 8 means the server has just placed the opening move. The squares, disabled by
        // StartfromScratch, become clickable at that point, and the square just taken is disabled
        // again below.
        movesLeft--;
        if (movesLeft == 8)
        {
            foreach (Transform boardNum in transform)
            {
                boardNum.GetComponent<Button>().interactable = true;
            }
        }

        int change = receivedMoves[receivedMoves.Count - 1];
        // Draws the last received move in the current player's mark and then checks whether the
        // game has ended.
        currentConfig[receivedMoves[receivedMoves.Count - 1]] = currentPlayer;
        if (currentPlayer == -1)
        {
            transform.GetChild(change).GetComponent<TicBox>().inSquare.text = "O";
            transform.GetChild(change).GetComponent<Image>().color = blueClr;
        }
        else
        {
            transform.GetChild(change).GetComponent<TicBox>().inSquare.text = "X";
            transform.GetChild(change).GetComponent<Image>().color = redClr;
        }
        transform.GetChild(change).GetComponent<Button>().interactable = false;
        CheckConfig();
    }

    /// <summary>
    /// Returns to the state before a game: squares blank, white and disabled until the server
    /// opens, movesLeft 9, currentPlayer 1, AI button enabled, chat text and move list cleared.
    /// </summary>
    public void StartfromScratch()
    {
        currentConfig = new int[9];
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<TicBox>().inSquare.text = "";
            transform.GetChild(i).GetComponent<Image>().color = Color.white;
            transform.GetChild(i).GetComponent<Button>().interactable = false;
            currentConfig[i] = 0;
        }
        ticUI.HideStateText();
        movesLeft = 9;
        currentPlayer = 1;
        currentResult = 0;
        AIBtn.interactable = true;
        chatBotMgr.EmptyMessage();
        receivedMoves = new List<int>();
    }

    /// <summary>
    /// Locks every square and the AI button. Then it maps currentResult to the status text: 0 tied,
    /// -1 a completed O line, 1 a completed X line.
    /// </summary>
    void FinishGame()
    {
        Debug.Log("GameFinish");
        foreach (Transform boardNum in transform)
        {
            boardNum.GetComponent<Button>().interactable = false;
        }
        AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "-";
        AIBtn.interactable = false;
        
        switch (currentResult)
        {
            case 0:
                ticUI.ShowGameState("TIED");
                break;
            case -1:
                ticUI.ShowGameState("AI LOST");
                break;
            case 1:
                ticUI.ShowGameState("AI WON");
                break;
        }
        

    }

}
