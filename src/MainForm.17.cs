/*
 * Loads the draft menu version in a background worker, fills the menu picker on the UI thread, and
 * toggles which controls can be used around that work. The worker authenticates first. Only when
 * the login has no hierarchy id does it request the draft and merge its menus and then its
 * campaigns into one ArrayList, passed back as the result. The completion handler re-enables the
 * auth and store fields, then shows any error, loads that list into cmbMenus, or enables the
 * franchisee menu combo instead.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private void GetMenusBackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {

            var worker = sender as BackgroundWorker;

            var tester = new RestClient(GetBaseUrl());


            worker.ReportProgress(0, "Autenticando");
            // Runs before the hierarchy check, so it happens whether or not the draft is fetched.
            ReauthenticateForRequest();

            // With a hierarchy id, e.Result stays null; the completion handler takes its else
            // branch in that case and does not read it.
            if (!loginAccess.HierarchyId.HasValue)
            {
                worker.ReportProgress(80, "Buscando Menu");

                var request = new RestRequest("/panel/menuVersion/draft");
                request.AddParameter("Authorization", "Bearer " + this.accessToken, ParameterType.HttpHeader);

                var menusResp = tester.Get(request);

                // Any status other than 200, including other 2xx codes, throws; the worker hands
                // that exception to the completion handler as e.Error.
                if (menusResp.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception("Erro interno solicitando menus.");

                // The raw bytes are decoded as UTF-8 and parsed into a dynamic object that is
                // expected to carry both a menus and a campaigns array.
                dynamic menuObject = JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(menusResp.RawBytes));

                // Menus come before campaigns, so 2 menus and 1 campaign occupy indices 0 and 1
                // and then index 2, and index 0 is selected later.
                var list = new ArrayList();
                foreach (var menu in menuObject.menus)
                    list.Add(menu);

                foreach (var campaign in menuObject.campaigns)
                    list.Add(campaign);

                e.Result = list;
            }
        }

        private void GetMenusBackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // These run on success and on error alike, so the auth and store fields are always
            // usable again.
            this.EnableAuthFields();
            this.EnableStores();

            // If the worker threw, its error is shown and e.Result is not read, since reading it
            // would raise the stored exception.
            if (e.Error != null)
            {
                AppLogger.Error("Get menus failed", e.Error);
                MessageBox.Show(e.Error.Message, @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (!loginAccess.HierarchyId.HasValue)
            {
                var result = e.Result as ArrayList;
                this.cmbMenus.Items.Clear();
                this.cmbMenus.Items.AddRange(result.ToArray());
                // With no menu or campaign nothing is selected.
                this.cmbMenus.SelectedIndex = result.Count > 0 ? 0 : -1;
                this.cmbMenus.Enabled = true;
            }
            else
            {
                this.comboFranchiseeMenus.Enabled = true;
            }

            // Restored in every branch, while btStop, which DisableAllFields also turns off, is
            // left disabled here.
            this.btStart.Enabled = true;
            this.btGetMenus.Enabled = true;
        }

        private void cmbMenus_Format(object sender, ListControlConvertEventArgs e)
        {
            // Format runs as items are rendered, so each formatting pass also clears the progress
            // bar and status text.
            progressBar.Value = 0;
            lbStatus.Text = "";

            dynamic menu = e.Value;
            // An item with no endIn is labelled as a menu, and one with any end date is labelled
            // as a campaign.
            if (menu.endIn == null)
                e.Value = string.Format("Menu - {0}", menu.name);
            else
                e.Value = string.Format("Campanha - {0}", menu.name);
        }

        private void DisableAllFields()
        {
            this.txtClientCode.Enabled = false;
            this.cmbEnvironment.Enabled = false;
            this.txtUsername.Enabled = false;
            this.txtPassword.Enabled = false;
            this.cbSaveCredentials.Enabled = false;
            this.btRemoveCredentials.Enabled = false;
            this.btAuthenticate.Enabled = false;
            this.comboStores.Enabled = false;
            this.cmbMenus.Enabled = false;
            this.comboFranchiseeMenus.Enabled = false;
            this.btGetMenus.Enabled = false;
            this.btStart.Enabled = false;
            this.btStop.Enabled = false;
            this.rbPos.Enabled = false;
            this.rbMobilePos.Enabled = false;
            this.rbTotem.Enabled = false;
            this.btOpenUi.Enabled = false;
        }

        private void EnableAuthFields()
        {
            this.txtClientCode.Enabled = true;
            this.cmbEnvironment.Enabled = true;
            this.txtUsername.Enabled = true;
            this.txtPassword.Enabled = true;
            this.cbSaveCredentials.Enabled = true;
            this.btRemoveCredentials.Enabled = true;
            this.btAuthenticate.Enabled = true;
        }

        private void EnableStores()
        {
            this.comboStores.Enabled = true;
        }

        private void rbTotem_CheckedChanged(object sender, EventArgs e)
        {
            if (rbTotem.Checked)
            {
                // A fresh BindingSource on each toggle rebinds cmbPos, replacing its items with
                // the totem list or the full list.
                this.cmbPos.DataSource = new BindingSource(this.totemPosSaleTypes, null);
            }
            else
            {
                this.cmbPos.DataSource = new BindingSource(this.allPosSaleTypes, null);
            }
        }

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
