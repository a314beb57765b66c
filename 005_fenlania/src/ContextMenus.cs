/*
 * Builds the tray menu and routes its items to AutoRevive, keeping Start and Stop enabled opposite
 * each other and the icon in step. Start and Stop are also reached from process Exited handlers on
 * worker threads, so menu changes go through Invoke when required. Create must run first, because
 * Start and Stop use the menu field it sets.
 */
using System;
using System.Windows.Forms;

namespace fenlania
{
    /// <summary>
    /// ContextMenu::Text, Event 처리를 수행. AutoRevive 객체의 특정 method를 호출함
    /// </summary>
    class ContextMenus
    {
        public ToolStripMenuItem itemStart = null;
        public ToolStripMenuItem itemStop = null;

        private ContextMenuStrip menu = null;

        /// <summary>
        /// After building the items, both processes start right away. A failure there opens the
        /// Confirm dialog before the menu is returned.
        /// </summary>
        public ContextMenuStrip Create()
        {
            menu = new ContextMenuStrip();
            
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = Localization.TextResource.tray_runbelsalor;
            item.Click += new EventHandler(this.Run_Click);
            menu.Items.Add(item);
            
            ToolStripSeparator sep = new ToolStripSeparator();
            menu.Items.Add(sep);
            
            itemStart = new ToolStripMenuItem();
            itemStart.Text = Localization.TextResource.tray_start;
            itemStart.Click += new EventHandler(this.Start_Click);
            menu.Items.Add(itemStart);
            
            itemStop = new ToolStripMenuItem();
            itemStop.Text = Localization.TextResource.tray_stop;
            itemStop.Click += new EventHandler(this.Stop_Click);
            menu.Items.Add(itemStop);
            
            sep = new ToolStripSeparator();
            menu.Items.Add(sep);
            
            item = new ToolStripMenuItem();
            item.Text = Localization.TextResource.tray_exit;
            item.Click += new EventHandler(this.Exit_Click);
            menu.Items.Add(item);
            
            try
            {
                Start(true, true);
            }
            catch
            {
                this.Confirm();
            }

            return menu;
        }

        /// <summary>
        /// If AutoRevive.Start throws, the exception propagates before the items or icon change.
        /// </summary>
        public void Start(bool bKIS, bool bKISAgent)
        {
            Program.ms_AutoRevive.Start(bKIS, bKISAgent);
            
            if (menu.InvokeRequired)
            {
                menu.Invoke
                    ((MethodInvoker)
                         delegate
                             {
                                 itemStart.Enabled = false;
                                 itemStop.Enabled = true;
                             }
                    );
            }
            else
            {
                itemStart.Enabled = false;
                itemStop.Enabled = true;
            }
            
            Program.ms_AutoRevive.ProcessIcon.ChangeIcon(true);
        }

        public void Run_Click(Object sender, EventArgs e)
        {
            Program.ms_AutoRevive.RunBelsaLor();
        }

        /// <summary>
        /// Stopping first turns Start into a restart when the processes are already running.
        /// </summary>
        public void Start_Click(Object sender, EventArgs e)
        {
            //Restart키 대체 방안 요청에 따라 Restart 이외에 Start관련 code작성
            Stop();
            Start(true, true);
        }

        public void Stop_Click(Object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Repeats until a start succeeds or the user cancels. OK retries Stop and Start, and a
        /// throw shows the dialog again. Cancel stops everything and exits the process with code 0.
        /// </summary>
        public void Confirm()
        {
            while (true)
            {
                DialogResult res =
                    MessageBox.Show(
                        Localization.TextResource.firewall_message,
                        "BelsaLor",
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Exclamation);

                try
                {
                    if (res == DialogResult.OK || res == DialogResult.Yes)
                    {
                        Stop();
                        Start(true, true);
                    }
                    else
                    {
                        Stop();
                        Environment.Exit(0);
                    }
                }
                catch
                {
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// PAUSE is held true while killing, so m_exitCatch skips revival during that time. It is
        /// cleared afterwards.
        /// </summary>
        public void Stop()
        {
            Program.ms_AutoRevive.PAUSE = true;
            Program.ms_AutoRevive.Stop();
            
            if (menu.InvokeRequired)
            {
                menu.Invoke
                    ((MethodInvoker)delegate
                              {
                                  itemStart.Enabled = true;
                                  itemStop.Enabled = false;
                              }
                    );
            }
            else
            {
                itemStart.Enabled = true;
                itemStop.Enabled = false;
            }
            
            Program.ms_AutoRevive.ProcessIcon.ChangeIcon(false);
            
            Program.ms_AutoRevive.PAUSE = false;
        }

        /// <summary>
        /// Kills every related process and ends the message loop, so Main's using block then
        /// disposes the tray icon.
        /// </summary>
        void Exit_Click(object sender, EventArgs e)
        {
            Program.ms_AutoRevive.KillProcessBelsaLor();
            Application.Exit();
        }
    }
}
