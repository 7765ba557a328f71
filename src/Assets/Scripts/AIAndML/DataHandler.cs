/*
 * Runs the training server's HTTP exchange as coroutines that all go through one GET helper, which
 * logs a failure and calls its callback only on success. StartConnection returns an unstarted
 * iterator that stores the run's uuid. It must finish before GetData, whose URL joins the base
 * URI, that uuid and the epoch. StopTraining runs its stop request as a nested coroutine.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

// Talks to the training server: starts a run, fetches each epoch's data and stops the run.
public class DataHandler : MonoBehaviour
{
    [HideInInspector] public string uuid;
    [HideInInspector] public Vector3[] LossVertices;
    [HideInInspector] public EpochData epochData;

    string trainUri;

    public IEnumerator StartConnection(string connectionString)
    {
        uuid = null;
        // For "…/train?lr=0.1" this keeps "…/train", the base that GetData and StopTraining add
        // the run and epoch to.
        trainUri = connectionString.Split('?')[0];
        return Get(connectionString, text => uuid = JsonConvert.DeserializeAnonymousType(text, new { uuid = "" }).uuid);
    }

    public IEnumerator GetData(int epoch)
    {
        return Get($"{trainUri}/{uuid}/{epoch}", text =>
        {
            epochData = JsonConvert.DeserializeObject<EpochData>(text);
            LossVertices = Array.ConvertAll(epochData.lossVertices, v => new Vector3(v[0], v[1], v[2]));
        });
    }

    public IEnumerator StopTraining()
    {
        if (uuid == null) yield break;
        string run = uuid;
        // Cleared before the request, so a second call returns at once.
        uuid = null;
        yield return StartCoroutine(Get($"{trainUri}/{run}/stop", text => Debug.Log("Training stopped: " + run)));
    }

    IEnumerator Get(string uri, Action<string> onText)
    {
        using (UnityWebRequest uwr = UnityWebRequest.Get(uri))
        {
            yield return uwr.SendWebRequest();

            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error While Sending: " + uwr.error);
            }
            else
            {
                onText(uwr.downloadHandler.text);
            }
        }
    }

    public class EpochData
    {
        public double trainingLoss;
        public double[] weights;
        public float[] consideredWeights;
        public float[][] lossVertices;
    }
}
