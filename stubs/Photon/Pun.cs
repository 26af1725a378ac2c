// Stands in for Photon PUN 2's callback base class, PhotonView RPCs and [PunRPC] (in-process, one local client).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        /// <summary>
        /// OnPlayerEnteredRoom, OnPlayerLeftRoom, OnMasterClientSwitched and OnLeftLobby are never
        /// raised by this stub, because no other client ever joins.
        /// </summary>
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>
        /// No ViewID or network registration is checked here, unlike PUN, and RpcTarget.Others
        /// never runs anything because no other client exists.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (Sendable(methodName) && target == RpcTarget.All)
            {
                Execute(methodName, parameters);
            }
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (Sendable(methodName) && targetPlayer == PhotonNetwork.LocalPlayer)
            {
                Execute(methodName, parameters);
            }
        }

        private static bool Sendable(string methodName)
        {
            if (PhotonNetwork.InRoom)
            {
                return true;
            }
            Debug.LogWarning("RPC \"" + methodName + "\" not sent: RPCs can only be sent in rooms.");
            return false;
        }

        private void Execute(string methodName, object[] parameters)
        {
            parameters = parameters ?? new object[0];
            bool found = false;
            foreach (MonoBehaviour component in GetComponents<MonoBehaviour>())
            {
                for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && Fits(m.GetParameters(), parameters));
                    if (method == null)
                    {
                        continue;
                    }
                    found = true;
                    ParameterInfo[] declared = method.GetParameters();
                    object[] args = declared.Select((p, i) => i < parameters.Length ? parameters[i] : p.DefaultValue).ToArray();
                    try
                    {
                        method.Invoke(component, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError("PhotonView on \"" + name + "\" has no method \"" + methodName + "\" marked with [PunRPC] that takes " + parameters.Length + " argument(s).");
            }
        }

        private static bool Fits(ParameterInfo[] declared, object[] given)
        {
            if (given.Length > declared.Length || declared.Skip(given.Length).Any(p => !p.IsOptional))
            {
                return false;
            }
            for (int i = 0; i < given.Length; i++)
            {
                Type type = declared[i].ParameterType;
                if (given[i] == null ? type.IsValueType : !type.IsInstanceOfType(given[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
