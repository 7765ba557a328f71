using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays files from StreamingAssets by name on the VideoPlayer attached to the same object.
/// </summary>
public class VidPlayer : MonoBehaviour
{
  private VideoPlayer videoPlayer;

  void Start()
  {
      // Get the VideoPlayer component
      videoPlayer = GetComponent<VideoPlayer>();
  }

  public void PlayVideo(string videoName)
  {
      // Does nothing until Start has cached the component, or when none is attached.
      if (videoPlayer)
      {
          // Construct the full path to the video file in StreamingAssets
          string videoPath = System.IO.Path.Combine(Application.streamingAssetsPath, videoName);
          Debug.Log(videoPath);
          // Set the URL of the VideoPlayer
          videoPlayer.url = videoPath;

          // Play the video
          videoPlayer.Play();
      }
  }
  
  public void StopVideo()
  {
      if (videoPlayer)
      {
          videoPlayer.Stop();
      }
  }
}
