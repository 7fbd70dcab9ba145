using UnityEngine;
using System.Collections;



/// <summary>
/// The chat on the "Photon" object. The managers only check its photonView before announcing a
/// departure.
/// </summary>
public class ChatBraretia : Photon.MonoBehaviour
{
}
