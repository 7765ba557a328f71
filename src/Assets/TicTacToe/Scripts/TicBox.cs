/*
 * Holds the label of one board square and clears it at start.
 */
using TMPro;

using UnityEngine;

public class TicBox : MonoBehaviour
{
   public TMP_Text inSquare;
   
   void Start()
    {
      inSquare.text = "";
    }
}
