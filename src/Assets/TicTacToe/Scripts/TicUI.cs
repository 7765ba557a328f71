/*
 * Drives the training screen. It has one left and two right info panels with their opening
 * buttons, and a title shown only while every panel is closed. It also has a batch stepper for
 * numbered training videos, a start/stop toggle for a flow animation, and the status line that
 * TicMgr writes results into. batchNo starts at -0.5 (not started) and steps by 0.5 up to a cap of
 * 3.5; each step plays a clip through vp1 whose name comes from that value. Update sets the batch
 * label and the stepper buttons' visibility from batchNo every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TicUI : MonoBehaviour
{
   [SerializeField] private GameObject LeftPanel;
   [SerializeField] private GameObject RightPanel1;
   [SerializeField] private GameObject RightPanel2;
   
   [SerializeField] private GameObject RightBtn1;
   [SerializeField] private GameObject RightBtn2;

   [SerializeField] private GameObject BackToTrainingBtn;

   [SerializeField] private GameObject MainTitle;
   
   [SerializeField] private TMP_Text statusText;

   [SerializeField] private GameObject testTextBox;
   [SerializeField] private TMP_Text testText;
   [SerializeField] private float hideTextsTimer;

   [SerializeField] private TMP_Text BatchText;

   [SerializeField] private UnityEngine.UI.Button startBtn;
   [SerializeField] private UnityEngine.UI.Button prevBtn;
   [SerializeField] private UnityEngine.UI.Button nextBtn;

   /// <summary>
   /// -0.5 means training has not started. Otherwise the value runs from 0 to 3.5 in steps of 0.5.
   /// </summary>
   [SerializeField] private float batchNo;

   [SerializeField] private VidPlayer vp1;
   [SerializeField] private VidPlayer vp2;

   [SerializeField] private TicMgr ticmgr;

   [SerializeField] private UnityEngine.UI.Button StartAnimBtn;
   
   /// <summary>
   /// Activates the panels' shared parent but hides each panel. The toggle is set to "Start", and
   /// StartAnim reads that label as its state.
   /// </summary>
   void Start()
   {
      RightPanel1.transform.parent.gameObject.SetActive(true);
      LeftPanel.SetActive(false);
      RightPanel1.SetActive(false);
      RightPanel2.SetActive(false);
      HideStateText();
      HideTestText();
      batchNo = -.5f;
      StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "Start";
      StartAnimBtn.gameObject.GetComponent<Image>().color = ticmgr.blueClr;
   }

   void Update()
   {

      if (!LeftPanel.activeInHierarchy && !RightPanel1.activeInHierarchy && !RightPanel2.activeInHierarchy)
      {
         MainTitle.SetActive(true);
      }
      else
      {
         MainTitle.SetActive(false);
      }
      
      if (batchNo >= 0)
      {
         BatchText.text = "BATCH " + batchNo.ToString();
      }
      else
      {
         BatchText.text = "-";
      }
      
      // Any negative value snaps back to -0.5, showing only the start button. From 0.5 upward the
      // previous button is shown, and from 0 to 3 the next button. At 3.5 and at 0 the hiding is
      // done by nextBatch and PreviousBatch.
      if (batchNo < 0)
      {
         batchNo = -.5f;
         prevBtn.gameObject.SetActive(false);
         nextBtn.gameObject.SetActive(false);
         startBtn.gameObject.SetActive(true);
      }
      else if (batchNo >= .5 )
      {
         prevBtn.gameObject.SetActive(true);
      }
      if (batchNo >= 0 && batchNo <= 3)
      {
         nextBtn.gameObject.SetActive(true);
      }
   }
   
   
   /// <summary>
   /// The button passed in is the one that openLeftPanel hid, so it is shown again here.
   /// </summary>
   public void closeLeftPanel(GameObject btn)
   {
      LeftPanel.SetActive(false);
      BackToTrainingBtn.SetActive(true);
      btn.SetActive(true);
   }
   
   /// <summary>
   /// Both right panels share RightBtn1 and RightBtn2, and the two buttons stay hidden while either
   /// panel is open.
   /// </summary>
   public void closeRightPanel1()
   {
      RightPanel1.SetActive(false);
      RightBtn1.SetActive(true);
      RightBtn2.SetActive(true);
      BackToTrainingBtn.SetActive(true);
   }
   
   public void closeRightPanel2()
   {
      RightPanel2.SetActive(false);
      RightBtn1.SetActive(true);
      RightBtn2.SetActive(true);
      BackToTrainingBtn.SetActive(true);
   }

   public void openLeftPanel(GameObject btn)
   {
      BackToTrainingBtn.SetActive(false);
      btn.SetActive(false);
      LeftPanel.SetActive(true);
   }
   
   public void openRightPanel1()
   {
      BackToTrainingBtn.SetActive(false);
      RightBtn1.SetActive(false);
      RightBtn2.SetActive(false);
      RightPanel1.SetActive(true);
   }
   
   public void openRightPanel2()
   {
      BackToTrainingBtn.SetActive(false);
      RightBtn1.SetActive(false);
      RightBtn2.SetActive(false);
      RightPanel2.SetActive(true);
   }

   /// <summary>
   /// TicMgr's FinishGame calls this with the result. HideStateText puts "-" back.
   /// </summary>
   public void ShowGameState(string msg)
   {
      Debug.Log(msg);
      statusText.text = msg;
   }

   public void ShowErrorMsg(string msg)
   {
      Debug.Log(msg);
      testTextBox.SetActive(true);
      testText.text = msg;
   }

   public void HideStateText()
   {
      statusText.text = "-";
   }

   public void HideTestText()
   {
      testTextBox.SetActive(false);
      testText.text = "-";
   }

   /// <summary>
   /// Acts only from -0.5: it moves to batch 0 and plays its video, so further presses do nothing.
   /// </summary>
   public void StartTraining()
   {
      if (batchNo == -.5f)
      {
         batchNo += .5f;
         playVid(batchNo);
         startBtn.gameObject.SetActive(false);
         nextBtn.gameObject.SetActive(true);
      }
   }

   /// <summary>
   /// The button's label is the state. "Start" plays TTT-flow.mp4 on vp2 and turns the button red
   /// with "Stop"; any other label stops the video and sets the button back.
   /// </summary>
   public void StartAnim()
   {
      if (StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text == "Start")
      {
         vp2.PlayVideo("TTT-flow.mp4");
        StartAnimBtn.gameObject.GetComponent<Image>().color = ticmgr.redClr;
        StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "Stop";
      }
      else
      {
         vp2.StopVideo();
         StartAnimBtn.gameObject.GetComponent<Image>().color = ticmgr.blueClr;
         StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "Start";
      }

   }
   
   /// <summary>
   /// Example: from 2.5 the step goes to 3 and plays TTT_b3.mp4. From 3 it goes to 3.5, which is
   /// not below 3.5, so the value is held at 3.5, TTT_b3.5.mp4 plays, and the next button is
   /// hidden.
   /// </summary>
   public void nextBatch()
   {
      batchNo+=.5f;
      if (batchNo < 3.5)
      {
         playVid(batchNo);
      }
      else
      {
         batchNo =3.5f;
         playVid(batchNo);
         nextBtn.gameObject.SetActive(false);
      }
      
   }

   

   /// <summary>
   /// Example: from 0.5 the step goes to 0, which is not above 0, so the value is held at 0,
   /// TTT_b0.mp4 plays, and the previous button is hidden.
   /// </summary>
   public void PreviousBatch()
   {
      batchNo-=.5f;
      if (batchNo > 0f)
      {
         playVid(batchNo);
      }
      else
      {
         batchNo = 0f;
         playVid(batchNo);
         prevBtn.gameObject.SetActive(false);
      }
      
   }

   private void playVid(float batch)
   {
      // The invariant culture keeps the decimal point, so 1.5 gives "TTT_b1.5.mp4" and not
      // "TTT_b1,5.mp4". VidPlayer looks this name up under StreamingAssets.
      string videoName = "TTT_b"+batch.ToString(System.Globalization.CultureInfo.InvariantCulture)+".mp4";
      Debug.Log(videoName);
      vp1.PlayVideo(videoName);
   }

   public void GoBackToTraining()
   {
      // LoadScene finds the scene by name, so the scene must be listed in the build settings.
      SceneManager.LoadScene("T5_Scene");
   }
   
}
