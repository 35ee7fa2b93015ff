/*
 * Click handler stubs for three UI buttons; all of their bodies are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommButtonController : MonoBehaviour {

    public void OnClickHomeBtn(){

    }

    public void OnClickMapBtn(){

    }

    public void OnClickStroe(){
    }
}
