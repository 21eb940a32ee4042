/*
 * Serializable data holder whose only content is the string field Ret.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using Facebook.Unity;

/// <summary>
/// Serializable lets Unity's serializers fill the public field.
/// </summary>
[System.Serializable]
internal class MsgReturnValidatePlayerPurchase 
{
	public string Ret;
}
