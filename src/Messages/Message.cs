/*
 * Queues messages for sending and re-sends unacknowledged ones. Each MsgListener starts three
 * background loops in its constructor. The first dequeues pending messages, records those marked
 * IsReSend in a dictionary keyed by Id, and raises the static SendMsg event. The second re-raises
 * recorded messages once ReSendInterval seconds have passed since their last send, and drops those
 * past ReSendMaxCount. The third takes acknowledged ids from AddReceiveMsg and removes them from
 * the dictionary. Callers feed messages through AddSendMsg, and the finalizer cancels the loops.
 */
using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.LogHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EldaRo.Messages
{
    public class Message : ICalrivexId
    {
        public Message()
        {
            // The Id is "CALRIVEX-", then MMddHHmmssffff, then a random number from 1000 to 9998
            // (the upper bound of Next is exclusive). For example, 03-15 14:25:30.1234 with 5678
            // gives "CALRIVEX-031514253012345678". The year is not included.
            Id = $"CALRIVEX-{DateTime.Now:MMddHHmmssffff}{(new Random(Guid.NewGuid().GetHashCode()).Next(1000, 9999))}";
            // Messages are sent once and not tracked unless the caller sets IsReSend to true.
            SendCount = 0;
            LastSendDateTime = DateTime.Now;
            IsReSend = false;
        }

        public Message(string msg):this()
        {
            Content = msg;
        }

        public string Id { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Only Id and Content are serialized; the send tracking stays local.
        /// </summary>
        [JsonIgnore]
        public int SendCount { get; set; }

        [JsonIgnore]
        public DateTime LastSendDateTime { get; set; }

        /// <summary>
        /// 是否要重新发送
        /// </summary>
        [JsonIgnore]
        public bool IsReSend { get; set; }
    }

    public class MsgListener<T> where T:Message
    {
        public delegate void SendMsgEventHandle(T msg);
        /// <summary>
        /// The event is static in a generic class, so every MsgListener with the same T shares one
        /// handler list, and all their messages reach the same subscribers.
        /// </summary>
        public static event SendMsgEventHandle SendMsg;
        private volatile ConcurrentQueue<T> _messages;
        private volatile ConcurrentQueue<string> _receiveId;
        /// <summary>
        /// 发送中的消息
        /// </summary>
        private volatile ConcurrentDictionary<string, T> _reSendMsg;


        /// <summary>
        /// 重新发送的间隔时间（单位：秒）
        /// </summary>
        private int ReSendInterval { get; }
        /// <summary>
        /// 重新发送的最大次数
        /// </summary>
        private int ReSendMaxCount { get; }

        /// <summary>
        /// Defaults are 30 seconds and 3. The loops start at the end, once every queue exists,
        /// because they read the queues at once.
        /// </summary>
        public MsgListener()
        {
            ReSendInterval = 30;
            ReSendMaxCount = 3;

            _messages = new ConcurrentQueue<T>();
            _reSendMsg = new ConcurrentDictionary<string, T>();
            _receiveId = new ConcurrentQueue<string>();
            Cts = new CancellationTokenSource();
            Listener(Cts.Token);
        }

        public MsgListener(int reSendInterval,int reSendMaxCount)
            : this()
        {
            // this() has already started the loops with the defaults. They read these properties
            // on each pass, so the new values apply from then on.
            ReSendInterval = reSendInterval;
            ReSendMaxCount = reSendMaxCount;
        }

        public void AddSendMsg(T msg)
        {
            EnqueueS(msg);
        }

        public void AddReceiveMsg(string msg)
        { EnqueueR(msg);
        }

        /// <summary>
        /// Matches on the handler method name only, so a method with that name in any class counts.
        /// </summary>
        public static bool IsDelegateRegister(string methodName)
        {
            if (SendMsg == null)
            {
                return false;
            }

            Delegate[] delegates = SendMsg.GetInvocationList();
            foreach (var item in delegates)
            {
                if (item.Method.Name.Equals(methodName))
                {
                    return true;
                }
            }

            return false;
        }

        //取消消息发送取消的标记
        private CancellationTokenSource Cts { get; }

        private void Listener(CancellationToken cancellationToken)
        {
            Task.Factory.StartNew(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (_messages.Count > 0)
                    {
                        var msg = DequeueS();
                        if (msg == null)
                        {
                            continue;
                        }
                        // Recording before raising the event means an acknowledgment that arrives
                        // during the send already finds the message to remove. Recording
                        // afterwards could leave an acknowledged message to be re-sent.
                        AddSendingQueue(msg);
                        OnSendMessage(msg);
                    }
                    else
                    {
                        // Returns as soon as a message is queued, or after 5 seconds, then loops
                        // to check cancellation.
                        SpinWait.SpinUntil(() => _messages.Count >= 1, 5000);
                    }
                }
            }, cancellationToken);

            Task.Factory.StartNew(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (_reSendMsg.Count > 0)
                    {
                        // A message last sent at 10:00:00 with a 30-second interval is due from
                        // 10:00:30 on.
                        var tempMsgs = _reSendMsg?.Select(a => a.Value).Where(a => DateTime.Now >= a.LastSendDateTime.AddSeconds(ReSendInterval)).ToList();
                        if (tempMsgs.Any())
                        {
                            foreach (var item in tempMsgs)
                            {
                                //超过重新发送最大次数的消息不再发送
                                if (item.SendCount > ReSendMaxCount)
                                {
                                    // With the default 3, the first send raises SendCount to 1 and
                                    // re-sends raise it to 2, 3 and 4. The next due check finds 4
                                    // > 3 and removes the message, so it goes out four times at
                                    // most.
                                    RemoveSendingQueue(item.Id);
                                    continue;
                                }
                                LogHelper.LogDebug(this, "【ReSendMsg】:" + item.Id);
                                OnSendMessage(item);
                            }
                        }
                        else
                        {
                            // Waits up to 30 seconds for any recorded message to become due.
                            SpinWait.SpinUntil(() => _reSendMsg.Select(a => a.Value).Any(a => DateTime.Now >= a.LastSendDateTime.AddSeconds(ReSendInterval)), 30000);
                        }
                    }
                    else
                    {
                        SpinWait.SpinUntil(() => _reSendMsg.Select(a => a.Value).Any(a => DateTime.Now >= a.LastSendDateTime.AddSeconds(ReSendInterval)), 30000);
                    }
                }
            }, cancellationToken);

            Task.Factory.StartNew(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (_receiveId.Count > 0)
                    {
                        var msgId = DequeueR();
                        // Ids not in the dictionary, including those of messages not marked
                        // IsReSend, are ignored.
                        RemoveSendingQueue(msgId);
                    }
                    else
                    {
                        // Waits up to 60 seconds for an acknowledgment to arrive.
                        SpinWait.SpinUntil(() => _receiveId.Count > 0, 60000);
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnSendMessage(T msg)
        {
            // The count and time change only for re-sendable messages, and these are what the
            // re-send loop reads.
            if (msg.IsReSend)
            {
                msg.SendCount++;
                msg.LastSendDateTime = DateTime.Now;
            }
            LogHelper.LogDebug(this, "SendMsg-" + msg.Id);
            // BeginInvoke runs the handlers asynchronously, so the loops do not wait for delivery.
            // It takes one target, so each subscribed handler is invoked on its own.
            foreach (SendMsgEventHandle handler in SendMsg?.GetInvocationList() ?? new Delegate[0])
                handler.BeginInvoke(msg, null, null);
        }

        /// <summary>
        /// 发送消息入列
        /// </summary>
        /// <param name="message"></param>
        private void EnqueueS(T message)
        {
            // The lock pairs with DequeueS so that its Count check and TryDequeue act as one step.
            lock (_messages)
            {
                _messages.Enqueue(message);
            }

        }

        /// <summary>
        /// 回复消息收到
        /// </summary>
        /// <param name="msgId"></param>
        private void EnqueueR(string msgId)
        {
            lock (_receiveId)
            {
                _receiveId.Enqueue(msgId);
            }
        }

        /// <summary>
        /// 发送消息出列
        /// </summary>
        /// <returns></returns>
        private T DequeueS()
        {
            lock (_messages)
            {
                if (_messages.Count <= 0)
                {
                    return null;
                }

                _messages.TryDequeue(out var msg);
                return msg;
            }
        }

        /// <summary>
        /// 回复消息收到
        /// </summary>
        /// <returns></returns>
        private string DequeueR()
        {
            lock (_receiveId)
            {
                if (_receiveId.Count <= 0)
                {
                    return null;
                }
                _receiveId.TryDequeue(out var msgId);
                return msgId;
            }
        }

        /// <summary>
        /// 保存发送中的消息
        /// </summary>
        /// <param name="msg"></param>
        private void AddSendingQueue(T msg)
        {
            // A second message with an Id already recorded is not added, so the first one stays
            // tracked.
            if (msg.IsReSend && !_reSendMsg.ContainsKey(msg.Id))
            {
                _reSendMsg.TryAdd(msg.Id, msg);
            }
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="msgId"></param>
        private void RemoveSendingQueue(string msgId)
        {
            if (_reSendMsg.ContainsKey(msgId))
            {
                _reSendMsg.TryRemove(msgId, out _);
                // The lock on _messages only guards reading the waiting count for the log line.
                lock (_messages)
                {
                    LogHelper.LogDebug(this, $"Remove-[{msgId}]-[Wait:{_messages.Count}]");
                }
            }
        }

        ~MsgListener()
        {
            // Loops see the cancellation at their next check, which can be up to 60 seconds away
            // while one waits in SpinUntil.
            Cts.Cancel();
        }
    }
}
