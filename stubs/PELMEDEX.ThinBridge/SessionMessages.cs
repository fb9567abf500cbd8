// Stand-in for the bridge client's message calls on an IceLib session: a message goes to the in-process
// stand-in server (FaxPreferencesService) as bytes, and its reply comes back the same way.
using System;
using System.Threading.Tasks;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.ThinBridge
{
    public static class SessionMessages
    {
        /// <summary>An empty request with the given message id.</summary>
        public static Message CreateMessage(this Session session, long id)
        {
            return new Message(id);
        }

        /// <summary>Sends the request and returns the server's reply.</summary>
        public static Message SendMessage(this Session session, Message request)
        {
            session.EnsureConnected();
            Message sent = new Message();
            byte[] data = request.ToArray();
            sent.FromArray(data, data.Length);
            return FaxPreferencesService.Answer(session.UserId, sent);
        }

        public static IAsyncResult BeginSendMessage(this Session session, Message request, AsyncCallback callback, object state)
        {
            Task<Message> send = Task.Factory.StartNew(s => SendMessage(session, request), state);
            if (callback != null)
            {
                send.ContinueWith(t => callback(t));
            }
            return send;
        }

        /// <summary>Waits for the reply of BeginSendMessage; a failure of the send is thrown here.</summary>
        public static Message EndSendMessage(this Session session, IAsyncResult asyncResult)
        {
            return ((Task<Message>)asyncResult).GetAwaiter().GetResult();
        }
    }
}
