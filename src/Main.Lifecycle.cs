/*
 * Reads trigger feedback from a serial source and queues camera triggers that run as background
 * work, handing results back through Post. Each piece of work captures sessionId, and camera work
 * also captures operationId, when it starts or is queued. These are checked again before acting,
 * so output from an old connection or a cancelled operation is dropped. The closing and
 * disconnecting flags also stop new work and late callbacks.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace JallaRex
{
    public partial class Main : Form, Connect, IMessageFilter
    {
        /// <summary>
        /// Reads while bytes are available, taking at most 4096 per pass (10000 available gives a
        /// 4096-byte buffer), and stops on a zero count, a zero read or a session change.
        /// </summary>
        private void ReadSerialFeedback(int token, Func<int> available, Func<byte[], int> read)
        {
            try
            {
                while (token == sessionId && connectionReady)
                {
                    int count = available();
                    if (count <= 0) break;
                    var bytes = new byte[Math.Min(count, 4096)];
                    int readCount = read(bytes);
                    if (readCount <= 0) break;
                    AcceptTriggerBytes(bytes, readCount, token);
                }
            }
            catch (TimeoutException)
            {
                // A read timeout ends this pass without failing the connection; it is only traced.
                if (token == sessionId && connectionReady)
                    TraceController("RX transient timeout; awaiting original feedback deadline");
            }
            catch (Exception error)
            {
                store.Log("serial-read: " + error);
                // Checked before posting and again inside the posted callback, since the session
                // may end in between.
                if (token == sessionId && !closing && !disconnecting && connectionReady)
                    Post(() =>
                    {
                        if (token == sessionId && connectionReady && !closing && !disconnecting)
                            FailCommunication("C03", error.ToString());
                    });
            }
        }

        private void TriggerCamera()
        {
            QueueCamera(false);
        }

        private void QueueCamera(bool test)
        {
            QueueCamera(test, null);
        }

        private void QueueCamera(bool test, Action completed)
        {
            if (closing || disconnecting) return;
            // The Controller menu has no camera action, so completed runs at once on the calling
            // thread.
            if (currentMenu == "Controller")
            {
                if (completed != null) completed();
                return;
            }
            // The menu, keyboard action and mouse target are copied now, so later UI changes don't
            // alter queued work.
            string target = currentMenu;
            string error = "";
            int token = sessionId;
            int generation = operationId;
            var action = keyboardAction;
            var mouse = mouseTarget;
            // The work returns 0 when sent and -1 when skipped or failed; the second delegate
            // receives that value.
            cameraQueue.Enqueue(() =>
            {
                if (test) Thread.Sleep(150);
                if (token != sessionId || generation != operationId) return -1;
                Func<bool> current = delegate
                {
                    return token == sessionId && generation == operationId
                        && !closing && !disconnecting;
                };
                // A null lease means the wait for input gave up, reported as camera-busy.
                using (var lease = ResourceLease.WaitForInput(current))
                {
                    if (lease == null)
                    {
                        error = "camera-busy";
                        return -1;
                    }
                    if (!current()) return -1;
                    // VirtualMouse clicks the captured mouse target, CustomKeyboard sends the
                    // captured key action, and any other menu name is passed as the trigger
                    // target.
                    bool sent = target == "VirtualMouse"
                        ? VirtualMouse.TryClick(mouse, current, out error)
                        : (target == "CustomKeyboard"
                            ? camera.TryTrigger(action, current, out error)
                            : camera.TryTrigger(target, current, out error));
                    if (!sent)
                        store.Log("camera: " + error);
                    return sent ? 0 : -1;
                }
            }, delegate(int result)
            {
                if (result >= 0)
                {
                    if (completed != null)
                        Post(delegate
                        {
                            if (token == sessionId && generation == operationId
                                && !closing && !disconnecting)
                                completed();
                        });
                    if (test)
                        Post(delegate
                        {
                            if (token == sessionId && generation == operationId)
                            {
                                statusText.Text = L(target == "VirtualMouse"
                                    ? "mouse.sent" : "trigger.test-ok");
                                statusText.ToolTipText = statusText.Text;
                            }
                        });
                    return;
                }
                // A -1 from a stale session or operation is dropped by the check below; otherwise
                // any running task is stopped before the error is shown. The error text can be
                // empty when the work was skipped rather than failed.
                Post(delegate
                {
                    if (token != sessionId || generation != operationId) return;
                    if (taskActive || manualBusy) StopOperation(false);
                    SetStatus("camera-error");
                    notify(ErrorText(new InvalidOperationException(error)));
                });
            });
        }

        private void GapTips_Show(object sender, MouseEventArgs e)
        {
            lbl_16_04.BringToFront();
            lbl_16_04.Visible = true;
        }

        private void GapTips_Hide(object sender, EventArgs e)
        {
            lbl_16_04.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            // DisposeRuntime runs only on explicit disposal and before the designer components are
            // released.
            if (disposing && (components != null))
            {
                DisposeRuntime();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
