/*
 * Sends a render request to a server script as a form post and runs a callback only when the
 * request succeeds. The request object is serialized to JSON and placed in a single form field,
 * and the coroutine has to be started by a MonoBehaviour for the post to run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using System;

namespace elronor
{
    /// <summary>
    /// Plain data holder whose public fields are turned into JSON keys by JsonUtility, so renaming
    /// a field changes the payload the server receives.
    /// </summary>
    public class RenderRequest
    {
        public int user;
        public string mail;
        public string Ip;
        public string appartement;
        public int state;
        public string model;
        public int width;
        public int height;
        public float posX;
        public float posY;
        public float posZ;
        public float targetX;
        public float targetY;
        public float targetZ;
        public int renderType;
        public string destinationPath;
        public float enviroOrientation;
    }

    public class Render : MonoBehaviour
    {
        public string m_ServerScript = "";
      
        public IEnumerator SendRequest(RenderRequest request, Action callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("data", JsonUtility.ToJson(request));

            // The target address is the shared root followed by this component's script path.
            UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ServerScript, form);
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            // On either network or HTTP failure the error is only logged and the callback is never
            // invoked.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                callback?.Invoke();
                yield return 0;
            }
        }

    }
}
