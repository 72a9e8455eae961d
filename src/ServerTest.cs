/*
 * A MonoBehaviour that holds save, social and server-option helpers and a 104-byte buffer; its
 * Start and Update do nothing.
 */
using UnityEngine;



public class ServerTest : MonoBehaviour
{
    public SaveManager saveManager;
    public SocialManager socialManager;
    public ServerOptions serverOptions;
    private byte[] randomData = new byte[104];

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    bool friendsUpdated;
}
