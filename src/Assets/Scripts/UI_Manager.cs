/*
 * Reveals the Play game button when asked; PlayGame loads the TicTacToe scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI_Manager : MonoBehaviour
{
    [SerializeField] Button PlayGameButton;

    public void ShowPlayGameButton()
    {
        PlayGameButton.gameObject.SetActive(true);
    }

    public void PlayGame()
    {
        SceneManager.LoadScene("TicTacToe");
    }
}
