using AIAudioPlayer.ML;
using AIAudioPlayer.modelCNNPlayer.Playlist;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AIAudioPlayer
{
    partial class frmCNNPlayer
    {

        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCNNPlayer));
            this.chkRepeat = new System.Windows.Forms.CheckBox();
            this.trkVolume = new System.Windows.Forms.TrackBar();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.panelMix = new System.Windows.Forms.Panel();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnForward5 = new System.Windows.Forms.Button();
            this.btnBack5 = new System.Windows.Forms.Button();
            this.btnRewind = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnPlay = new System.Windows.Forms.Button();
            this.listPlaylist = new System.Windows.Forms.ListBox();
            this.lblTimePos = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.scrollTimePos = new System.Windows.Forms.HScrollBar();
            this.tmrPlaybackUpdate = new System.Windows.Forms.Timer(this.components);
            this.lblFilename = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.trkEQ0 = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.trkEQ1 = new System.Windows.Forms.TrackBar();
            this.trkEQ2 = new System.Windows.Forms.TrackBar();
            this.trkEQ3 = new System.Windows.Forms.TrackBar();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.trkEQ4 = new System.Windows.Forms.TrackBar();
            this.btnResetEQ = new System.Windows.Forms.Button();
            this.panelEQ = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddFiles = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPlaylistClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPlaylistSort = new System.Windows.Forms.ToolStripButton();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.trkVolume)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ4)).BeginInit();
            this.panelEQ.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkRepeat
            // 
            this.chkRepeat.AutoSize = true;
            this.chkRepeat.Location = new System.Drawing.Point(268, 84);
            this.chkRepeat.Name = "chkRepeat";
            this.chkRepeat.Size = new System.Drawing.Size(80, 19);
            this.chkRepeat.TabIndex = 30;
            this.chkRepeat.Text = "Repeat list";
            this.chkRepeat.UseVisualStyleBackColor = true;
            // 
            // trkVolume
            // 
            this.trkVolume.Location = new System.Drawing.Point(242, 24);
            this.trkVolume.Maximum = 100;
            this.trkVolume.Name = "trkVolume";
            this.trkVolume.Size = new System.Drawing.Size(104, 45);
            this.trkVolume.SmallChange = 2;
            this.trkVolume.TabIndex = 29;
            this.trkVolume.TickFrequency = 10;
            this.trkVolume.Value = 90;
            this.trkVolume.Scroll += new System.EventHandler(this.trkVolume_Scroll);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(242, 6);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(47, 15);
            this.label10.TabIndex = 28;
            this.label10.Text = "Volume";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label9.Location = new System.Drawing.Point(12, 444);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(22, 15);
            this.label9.TabIndex = 27;
            this.label9.Text = "EQ";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label8.Location = new System.Drawing.Point(12, 182);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(28, 15);
            this.label8.TabIndex = 26;
            this.label8.Text = "Mix";
            // 
            // panelMix
            // 
            this.panelMix.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelMix.Location = new System.Drawing.Point(12, 200);
            this.panelMix.Name = "panelMix";
            this.panelMix.Size = new System.Drawing.Size(335, 211);
            this.panelMix.TabIndex = 25;
            this.panelMix.Paint += new System.Windows.Forms.PaintEventHandler(this.panelEQ_Paint);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(297, 129);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(51, 48);
            this.btnNext.TabIndex = 24;
            this.btnNext.Text = ">|";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnForward5
            // 
            this.btnForward5.Location = new System.Drawing.Point(240, 129);
            this.btnForward5.Name = "btnForward5";
            this.btnForward5.Size = new System.Drawing.Size(51, 48);
            this.btnForward5.TabIndex = 23;
            this.btnForward5.Text = ">>";
            this.btnForward5.UseVisualStyleBackColor = true;
            this.btnForward5.Click += new System.EventHandler(this.btnForward5_Click);
            // 
            // btnBack5
            // 
            this.btnBack5.Location = new System.Drawing.Point(183, 129);
            this.btnBack5.Name = "btnBack5";
            this.btnBack5.Size = new System.Drawing.Size(51, 48);
            this.btnBack5.TabIndex = 22;
            this.btnBack5.Text = "<<";
            this.btnBack5.UseVisualStyleBackColor = true;
            this.btnBack5.Click += new System.EventHandler(this.btnBack5_Click);
            // 
            // btnRewind
            // 
            this.btnRewind.Location = new System.Drawing.Point(126, 129);
            this.btnRewind.Name = "btnRewind";
            this.btnRewind.Size = new System.Drawing.Size(51, 48);
            this.btnRewind.TabIndex = 21;
            this.btnRewind.Text = "|<";
            this.btnRewind.UseVisualStyleBackColor = true;
            this.btnRewind.Click += new System.EventHandler(this.btnRewind_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(69, 129);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(51, 48);
            this.btnStop.TabIndex = 19;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnPlay
            // 
            this.btnPlay.Location = new System.Drawing.Point(12, 129);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(51, 48);
            this.btnPlay.TabIndex = 20;
            this.btnPlay.Text = "Play";
            this.btnPlay.UseVisualStyleBackColor = true;
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // listPlaylist
            // 
            this.listPlaylist.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listPlaylist.FormattingEnabled = true;
            this.listPlaylist.ItemHeight = 15;
            this.listPlaylist.Location = new System.Drawing.Point(421, 30);
            this.listPlaylist.Name = "listPlaylist";
            this.listPlaylist.Size = new System.Drawing.Size(455, 574);
            this.listPlaylist.TabIndex = 17;
            this.listPlaylist.DoubleClick += new System.EventHandler(this.listPlaylist_DoubleClick);
            this.listPlaylist.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listPlaylist_KeyDown);
            // 
            // lblTimePos
            // 
            this.lblTimePos.AutoSize = true;
            this.lblTimePos.Font = new System.Drawing.Font("Segoe UI", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblTimePos.Location = new System.Drawing.Point(12, 31);
            this.lblTimePos.Name = "lblTimePos";
            this.lblTimePos.Size = new System.Drawing.Size(93, 40);
            this.lblTimePos.TabIndex = 16;
            this.lblTimePos.Text = "00:00";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 16);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 15);
            this.label6.TabIndex = 15;
            this.label6.Text = "Position:";
            // 
            // scrollTimePos
            // 
            this.scrollTimePos.LargeChange = 100;
            this.scrollTimePos.Location = new System.Drawing.Point(12, 105);
            this.scrollTimePos.Maximum = 10000;
            this.scrollTimePos.Name = "scrollTimePos";
            this.scrollTimePos.Size = new System.Drawing.Size(336, 17);
            this.scrollTimePos.SmallChange = 10;
            this.scrollTimePos.TabIndex = 31;
            this.scrollTimePos.ValueChanged += new System.EventHandler(this.scrollTimePos_ValueChanged);
            this.scrollTimePos.MouseCaptureChanged += new System.EventHandler(this.scrollTimePos_MouseCaptureChanged);
            // 
            // tmrPlaybackUpdate
            // 
            this.tmrPlaybackUpdate.Tick += new System.EventHandler(this.tmrPlaybackUpdate_Tick);
            // 
            // lblFilename
            // 
            this.lblFilename.AutoSize = true;
            this.lblFilename.Location = new System.Drawing.Point(12, 84);
            this.lblFilename.Name = "lblFilename";
            this.lblFilename.Size = new System.Drawing.Size(55, 15);
            this.lblFilename.TabIndex = 32;
            this.lblFilename.Text = "Filename";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(421, 631);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(234, 15);
            this.label1.TabIndex = 33;
            this.label1.Text = "Programmed by Jamie Rivera (c) 2024";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(271, 417);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 23);
            this.btnReset.TabIndex = 34;
            this.btnReset.Text = "Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // trkEQ0
            // 
            this.trkEQ0.Location = new System.Drawing.Point(9, 8);
            this.trkEQ0.Maximum = 30;
            this.trkEQ0.Name = "trkEQ0";
            this.trkEQ0.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trkEQ0.Size = new System.Drawing.Size(45, 104);
            this.trkEQ0.TabIndex = 35;
            this.trkEQ0.Tag = "0";
            this.trkEQ0.TickFrequency = 5;
            this.trkEQ0.Value = 15;
            this.trkEQ0.Scroll += new System.EventHandler(this.trkEQ_Scroll);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 15);
            this.label2.TabIndex = 36;
            this.label2.Text = "80 Hz";
            // 
            // trkEQ1
            // 
            this.trkEQ1.Location = new System.Drawing.Point(60, 8);
            this.trkEQ1.Maximum = 30;
            this.trkEQ1.Name = "trkEQ1";
            this.trkEQ1.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trkEQ1.Size = new System.Drawing.Size(45, 104);
            this.trkEQ1.TabIndex = 37;
            this.trkEQ1.Tag = "0";
            this.trkEQ1.TickFrequency = 5;
            this.trkEQ1.Value = 15;
            this.trkEQ1.Scroll += new System.EventHandler(this.trkEQ_Scroll);
            // 
            // trkEQ2
            // 
            this.trkEQ2.Location = new System.Drawing.Point(117, 8);
            this.trkEQ2.Maximum = 30;
            this.trkEQ2.Name = "trkEQ2";
            this.trkEQ2.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trkEQ2.Size = new System.Drawing.Size(45, 104);
            this.trkEQ2.TabIndex = 38;
            this.trkEQ2.Tag = "0";
            this.trkEQ2.TickFrequency = 5;
            this.trkEQ2.Value = 15;
            this.trkEQ2.Scroll += new System.EventHandler(this.trkEQ_Scroll);
            // 
            // trkEQ3
            // 
            this.trkEQ3.Location = new System.Drawing.Point(174, 8);
            this.trkEQ3.Maximum = 30;
            this.trkEQ3.Name = "trkEQ3";
            this.trkEQ3.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trkEQ3.Size = new System.Drawing.Size(45, 104);
            this.trkEQ3.TabIndex = 39;
            this.trkEQ3.Tag = "0";
            this.trkEQ3.TickFrequency = 5;
            this.trkEQ3.Value = 15;
            this.trkEQ3.Scroll += new System.EventHandler(this.trkEQ_Scroll);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(54, 121);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 15);
            this.label3.TabIndex = 40;
            this.label3.Text = "500 Hz";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(111, 121);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(46, 15);
            this.label4.TabIndex = 40;
            this.label4.Text = "1.2 KHz";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(168, 121);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(46, 15);
            this.label5.TabIndex = 41;
            this.label5.Text = "3.2 KHz";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(219, 121);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(37, 15);
            this.label11.TabIndex = 43;
            this.label11.Text = "7 KHz";
            // 
            // trkEQ4
            // 
            this.trkEQ4.Location = new System.Drawing.Point(225, 8);
            this.trkEQ4.Maximum = 30;
            this.trkEQ4.Name = "trkEQ4";
            this.trkEQ4.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trkEQ4.Size = new System.Drawing.Size(45, 104);
            this.trkEQ4.TabIndex = 42;
            this.trkEQ4.Tag = "0";
            this.trkEQ4.TickFrequency = 5;
            this.trkEQ4.Value = 15;
            this.trkEQ4.Scroll += new System.EventHandler(this.trkEQ_Scroll);
            // 
            // btnResetEQ
            // 
            this.btnResetEQ.Location = new System.Drawing.Point(271, 623);
            this.btnResetEQ.Name = "btnResetEQ";
            this.btnResetEQ.Size = new System.Drawing.Size(75, 23);
            this.btnResetEQ.TabIndex = 44;
            this.btnResetEQ.Text = "Reset EQ";
            this.btnResetEQ.UseVisualStyleBackColor = true;
            this.btnResetEQ.Click += new System.EventHandler(this.btnResetEQ_Click);
            // 
            // panelEQ
            // 
            this.panelEQ.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelEQ.Controls.Add(this.trkEQ0);
            this.panelEQ.Controls.Add(this.label2);
            this.panelEQ.Controls.Add(this.label11);
            this.panelEQ.Controls.Add(this.trkEQ1);
            this.panelEQ.Controls.Add(this.trkEQ4);
            this.panelEQ.Controls.Add(this.trkEQ2);
            this.panelEQ.Controls.Add(this.label5);
            this.panelEQ.Controls.Add(this.trkEQ3);
            this.panelEQ.Controls.Add(this.label4);
            this.panelEQ.Controls.Add(this.label3);
            this.panelEQ.Location = new System.Drawing.Point(12, 462);
            this.panelEQ.Name = "panelEQ";
            this.panelEQ.Size = new System.Drawing.Size(334, 155);
            this.panelEQ.TabIndex = 45;
            this.panelEQ.Paint += new System.Windows.Forms.PaintEventHandler(this.panelEQ_Paint);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripSeparator1,
            this.btnAddFiles,
            this.toolStripSeparator3,
            this.btnPlaylistClear,
            this.toolStripSeparator2,
            this.btnPlaylistSort});
            this.toolStrip1.Location = new System.Drawing.Point(421, 2);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(206, 25);
            this.toolStrip1.TabIndex = 46;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(47, 22);
            this.toolStripLabel1.Text = "Playlist:";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnAddFiles
            // 
            this.btnAddFiles.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAddFiles.Image = ((System.Drawing.Image)(resources.GetObject("btnAddFiles.Image")));
            this.btnAddFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddFiles.Name = "btnAddFiles";
            this.btnAddFiles.Size = new System.Drawing.Size(59, 22);
            this.btnAddFiles.Text = "Add Files";
            this.btnAddFiles.Click += new System.EventHandler(this.btnAddFiles_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPlaylistClear
            // 
            this.btnPlaylistClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPlaylistClear.Image = ((System.Drawing.Image)(resources.GetObject("btnPlaylistClear.Image")));
            this.btnPlaylistClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPlaylistClear.Name = "btnPlaylistClear";
            this.btnPlaylistClear.Size = new System.Drawing.Size(38, 22);
            this.btnPlaylistClear.Text = "Clear";
            this.btnPlaylistClear.Click += new System.EventHandler(this.btnPlaylistClear_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPlaylistSort
            // 
            this.btnPlaylistSort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPlaylistSort.Image = ((System.Drawing.Image)(resources.GetObject("btnPlaylistSort.Image")));
            this.btnPlaylistSort.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPlaylistSort.Name = "btnPlaylistSort";
            this.btnPlaylistSort.Size = new System.Drawing.Size(32, 22);
            this.btnPlaylistSort.Text = "Sort";
            this.btnPlaylistSort.Click += new System.EventHandler(this.btnPlaylistSort_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(836, 631);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(40, 15);
            this.linkLabel1.TabIndex = 47;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "About";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Music Files|*.mp3;*.m4a;*.ogg;*.wav;*.flac|All Files|*.*";
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.Title = "Load audio file";
            // 
            // frmCNNPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(879, 655);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.panelEQ);
            this.Controls.Add(this.btnResetEQ);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblFilename);
            this.Controls.Add(this.scrollTimePos);
            this.Controls.Add(this.chkRepeat);
            this.Controls.Add(this.trkVolume);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.panelMix);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnForward5);
            this.Controls.Add(this.btnBack5);
            this.Controls.Add(this.btnRewind);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnPlay);
            this.Controls.Add(this.listPlaylist);
            this.Controls.Add(this.lblTimePos);
            this.Controls.Add(this.label6);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmCNNPlayer";
            this.Text = "AI Audio Player";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCNNPlayer_FormClosing);
            this.Load += new System.EventHandler(this.frmCNNPlayer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trkVolume)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkEQ4)).EndInit();
            this.panelEQ.ResumeLayout(false);
            this.panelEQ.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button btnNext;
        private Button btnForward5;
        private Button btnBack5;
        private Button btnRewind;
        private Button btnStop;
        private Button btnPlay;
        private ListBox listPlaylist;
        private Label lblTimePos;
        private Label label6;
        private HScrollBar scrollTimePos;
        private System.Windows.Forms.Timer tmrPlaybackUpdate;
        private Label lblFilename;
        private Label label1;
        private Label label10;
        private Label label9;
        private Label label8;
        private Panel panelMix;
        private Button btnReset;
        private CheckBox chkRepeat;
        private TrackBar trkVolume;
        private Label label2;
        private Label label5;
        private Label label4;
        private Label label3;
        private TrackBar trkEQ3;
        private TrackBar trkEQ2;
        private TrackBar trkEQ1;
        private TrackBar trkEQ0;
        private Label label11;
        private TrackBar trkEQ4;
        private Button btnResetEQ;
        private Panel panelEQ;
        private ToolStrip toolStrip1;
        private ToolStripLabel toolStripLabel1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnPlaylistClear;
        private ToolStripButton btnPlaylistSort;
        private ToolStripSeparator toolStripSeparator2;
        private LinkLabel linkLabel1;
        private ToolStripButton btnAddFiles;
        private OpenFileDialog openFileDialog1;
        private ToolStripSeparator toolStripSeparator3;
    }
}
