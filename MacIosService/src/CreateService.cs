/*
 * Lets a client ask, per device, for new sub-services, and keeps a one-minute heartbeat to that
 * client. RendMessge first starts the heartbeat timer, then loops, reading one request at a time
 * under the shared redobj lock until Isoffice turns true. A CreateService request names a
 * ServiceBase subclass, which is built by reflection, bound to a random free port, set listening,
 * and reported back with its port. The timer thread and the receive loop share Isoffice and
 * Ofcount, and Close tears down the timer and the child services that ask to close with this one.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using LormeMex;
using System.Threading;
using IPhoneConnector;
using System.Reflection;
namespace MacIosService
{
    /// <summary>
    /// Master service: each child it creates is tracked in ServiceList and can close itself through
    /// the RendYes callback set below.
    /// </summary>
    public class CreateService : ServiceBase
    {

        public CreateService()
            : base()
        {
        }
        /// <summary>
        /// Children whose reply was sent; a child leaves the list through its own RendYes callback,
        /// or is closed by Close when it sets CloseWithCreateService.
        /// </summary>
        List<ServiceBase> ServiceList = new List<ServiceBase>();
        /// <summary>
        /// Heartbeat timer, created lazily and set back to null by Close so a later StartShakeHands
        /// builds a fresh one.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Builds the timer and its handler only once, then starts it only if it is not already
        /// running, so repeated calls never stack handlers.
        /// </summary>
        protected void StartShakeHands()
        {
            if (_timer == null)
            {
                _timer = new System.Timers.Timer();
                _timer.Interval = 60000;// 一分钟一次  
                // Runs on a timer thread, concurrently with the receive loop in RendMessge, and
                // talks to it only through Isoffice and Ofcount.
                _timer.Elapsed += new System.Timers.ElapsedEventHandler((a, c) =>
                    {
                        try
                        {
                            Dictionary<object, object> retDic = new Dictionary<object, object>();
                            retDic.Add("Command", "ShakeHands");
                            // A failed heartbeat counts a miss and sets Isoffice, which makes the
                            // receive loop in RendMessge leave after its current pass.
                            if (!SendData(retDic))
                            {
                                Ofcount++;
                                Isoffice = true;
                            }
                            // After five failed sends (for example five minutes of silence at one
                            // send per minute) NotClient is raised, if anyone subscribed, and the
                            // heartbeat stops.
                            if (Ofcount >= 5)
                            {
                                if (NotClient != null)
                                {
                                    NotClient();
                                }
                                _timer.Stop();
                            }
                        }
                        catch (SystemException ex)
                        {
                            BriviTec.SysLog.LogMessager.WriteDebug("StartShakeHands" + ex.Message);
                        }
                    });
            }

            if (!_timer.Enabled)
            {
                _timer.Start();
            }
        }
        /// <summary>
        /// Blocks the calling thread; when Isoffice ends the loop it falls through to Close, so the
        /// same call also tears the service down.
        /// </summary>
        public override void RendMessge()
        {
            StartShakeHands();
            while (!Isoffice)
            {
                // Only one request is handled at a time on redobj; the heartbeat handler does not
                // take this lock.
                lock (redobj)
                {
                    try
                    {
                        Dictionary<string, object> dictvalue = Receive() as Dictionary<string, object>;
                        if (dictvalue != null)
                        {
                            if (HastCommand(dictvalue))
                            {
                                // A recognised command other than CreateService gets no reply at
                                // all; only unrecognised commands and empty input are answered
                                // with an error.
                                if (dictvalue["Command"].ToString() == "CreateService")
                                {

                                    // The request's Udid must equal the DeviceId of the device
                                    // this service is bound to; any other value is refused with an
                                    // error.
                                    string uuid = ((IPhone)device.FileSystem.GetProvider()).DeviceId;
                                    if (dictvalue.ContainsKey("Udid"))
                                    {

                                        string udid = dictvalue["Udid"].ToString();
                                        if (uuid == udid)
                                        {


                                            if (dictvalue.ContainsKey("ServiceName"))
                                            {

                                                Assembly assemblyObject = Assembly.GetExecutingAssembly();
                                                // ServiceName is taken as a class name in the
                                                // MacIosService namespace; a name that resolves to
                                                // no type, or to a type that is not a ServiceBase,
                                                // yields null and an error reply.
                                                ServiceBase serivce = assemblyObject.CreateInstance(@"MacIosService." + dictvalue["ServiceName"].ToString()) as ServiceBase;
                                                if (serivce != null)
                                                {
                                                    // Lets the child remove and close itself; it
                                                    // captures the serivce variable, so setting it to
                                                    // null only clears this closure's copy.
                                                    serivce.RendYes = new Action(() =>
                                                    {
                                                        ServiceList.Remove(serivce);
                                                        serivce.Close();
                                                        serivce = null;
                                                    });

                                                    long tick = DateTime.Now.Ticks;
                                                    // Seeds the generator from the current ticks,
                                                    // combining the low and high 32-bit halves.
                                                    Random ran = new Random((int)(tick & 0xffffffffL) | (int)(tick >> 32));
                                                    int port;
                                                    // Next(200, 60000) returns 200 to 59999; the loop
                                                    // redraws until the child's CreateService accepts
                                                    // the port, with no limit on attempts.
                                                    do
                                                    {
                                                        port = 0;
                                                        port = ran.Next(200, 60000);

                                                    } while (!serivce.CreateService(port));

                                                    // Name and device are set before Listen, so the
                                                    // child has its device before it starts accepting
                                                    // clients.
                                                    serivce.Name = dictvalue["ServiceName"].ToString();

                                                    serivce.device = device;

                                                    Dictionary<object, object> retDic = new Dictionary<object, object>();
                                                    retDic.Add("Command", "CreateService");
                                                    retDic.Add("ServiceName", dictvalue["ServiceName"].ToString());
                                                    retDic.Add("Udid", udid);
                                                    retDic.Add("port", port.ToString());
                                                    serivce.Listen(true, false);
                                                    // The child is tracked only if the reply carrying
                                                    // its port was sent; otherwise it keeps listening
                                                    // but is not in ServiceList.
                                                    if(SendData(retDic))
                                                    ServiceList.Add(serivce);


                                                }
                                                else
                                                {
                                                    SendErr("创建服务失败");
                                                }
                                            }
                                            else
                                            {
                                                SendErr("服务名称为空");
                                            }
                                        }
                                        else
                                        {
                                            SendErr("此设备未接入");
                                        }

                                    }
                                    else
                                    {
                                        SendErr("UDID为空");
                                    }

                                }
                            }
                            else
                            {
                                SendErr("命令不能识别");
                            }
                        }
                        else
                        {
                            SendErr("收到数据为空");
                        }
                    }
                    catch (SystemException ex)
                    {
                        SendErr(ex.Message);
                    }
                }
            }
            Close();
        }
        /// <summary>
        /// Closes the base first, then stops and discards the timer so no heartbeat fires
        /// afterwards.
        /// </summary>
        public override void Close()
        {
            base.Close();
            if (_timer != null)
            {
                _timer.Close();
                _timer.Dispose();
                _timer = null;
            }

            // Only children flagged CloseWithCreateService are closed; the rest stay open after
            // this service ends.
            for (int i = 0; i < ServiceList.Count; i++)
            {
                if (ServiceList[i] != null && ServiceList[i].CloseWithCreateService)
                    ServiceList[i].Close();
            }
        }
    }
}
