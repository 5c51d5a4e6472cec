using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Elrevan
{
  public partial class DriverMainClass
  {
    /// <summary>
    ///   This class holds all the jobs on the camera, and allow acess and control to each one.
    /// </summary>
    private JobsManager JobsClass;

    //flags
    private bool DidntFindInSightExe;

    public CameraConnectionMode CamereCommStatus;
    /// <summary>
    ///   camera raws part from elrevan core
    /// </summary>
    private CameraConnection CamConnectionClass;

    private BrushConverter bc;
    /// <summary>
    ///   timer to snchronize the connection between elrevan and the camera, watch dog that will invoket the processing when it will be connected.
    /// </summary>
    private DispatcherTimer CameraConnectionWatchDog;

    /// <summary>
    ///   Communication part from elrevan core
    /// </summary>
    private ManagerComm ManagerCommClass;

    private bool DoNotReEnterFlag;
    /// <summary>
    ///   camera ini file.
    /// </summary>
    public IniFileInterface CamIniFile;
    /// <summary>
    ///   map ini file of the cell.
    /// </summary>
    private IniFileInterface MapIniFile;

    private Brush RedBrush;
    private Brush GreenBrush;
    /// <summary>
    /// Stays -1 until the command line has been parsed.
    /// </summary>
    private int ChannelNum = -1;

    private Brush YellowBrush;

    //Colors
    private Brush WhiteBrush;
    private Brush BlackBrush;

    /// <summary>
    /// Matches the width of tb_man in the layout.
    /// </summary>
    private int MessageBoxFullSize = 538;
    private int QCRDelayInSec = 5;
    private int QCRDelayCounter;
    private bool QcrFromManager;
    private Brush GrayBrush;

    private DispatcherTimer GUIUpdateTimer;
    private DispatcherTimer QCROneSecTimer;

    /// <summary>
    ///   workstation ini file
    /// </summary>
    private IniFileInterface WsIniFile;
    /// <summary>
    /// Narrower so the message box ends before the jobs list, which starts at Canvas.Left 426.
    /// </summary>
    private int MessageBoxStandaloneSize = 406;

    // gui part
    private int MainTextboxFullHeight = 196;
    /// <summary>
    /// 104 + 164 ends at 268, above the button row at 274; the full 196 reaches 300 and covers that
    /// row.
    /// </summary>
    private int MainTextboxPartHeight = 164;
    // category define the status of elrevan and switch between this status(mode)
    public MainMode Mode;


    //flag
    private bool SimulationOnlyMode;

    //flag
    private bool RealStandAloneMode;


    // variabkes for string manipelation
    private string IniFile = "";
    private string[] arguments;

    // elrevan path directory
    private string MapIniFilePath;


    //name of workstation
    private string WorkstationName = "RVP";
    // number of window to connect to driver
    private int WorkstationIndex = -1;

    /// <summary>
    ///   default driver constractor
    /// </summary>
    public DriverMainClass()
    {
      InitializeComponent();

      //colors definition
      bc = new BrushConverter();
      RedBrush = (Brush)bc.ConvertFrom("#ffea1f28");
      GreenBrush = (Brush)bc.ConvertFrom("#ff008752");
      YellowBrush = (Brush)bc.ConvertFrom("#fff6d500");
      WhiteBrush = (Brush)bc.ConvertFrom("White");
      BlackBrush = (Brush)bc.ConvertFrom("Black");
      GrayBrush = (Brush)bc.ConvertFrom("Gray");


      //bkg rectungale selection buttons for manual mode
      btn_manual_Pass.Visibility = Visibility.Hidden;
      btn_manual_Fail.Visibility = Visibility.Hidden;
      Bkg_Online.Visibility = Visibility.Hidden;
      Bkg_SimAuto.Visibility = Visibility.Hidden;
      Bkg_SimMan.Visibility = Visibility.Hidden;
      Bkg_StandAlone.Visibility = Visibility.Hidden;
      lb_JobsList.Visibility = Visibility.Hidden;

      //tool tip msg for elrevan setup
      lblIniFileLocation.ToolTip = Elrevan.Properties.Resources.ToolTipIniFileBox;
      lblAddress.ToolTip = Elrevan.Properties.Resources.ToolTipIPbox;
      btn_TestCamera.ToolTip = Elrevan.Properties.Resources.ToolTipStandAloneButton;
      lb_JobsList.ToolTip = Elrevan.Properties.Resources.ToolTipJobsList;

      //get args
      arguments = Environment.GetCommandLineArgs();

      if (arguments.Length > 1)
      {
        //folder and ini file path
        try
        {
          // arguments[0] is the exe path. At least four entries are needed, and a missing one
          // throws inside this try, so the app exits with the argument error.
          IniFile = Directory.GetCurrentDirectory() + "\\" + arguments[1];
          WorkstationIndex = int.Parse(arguments[2]);
          // Set only after int.Parse has accepted the text, and the raw text is kept: "02" gives
          // index 2 but the name "RVP02".
          WorkstationName += arguments[2];
          // Only the last character of the fourth argument is used, so "CH3" gives channel 3; a
          // non-digit throws and the catch below ends the program.
          ChannelNum = int.Parse(arguments[3].Substring(arguments[3].Length - 1, 1));

          //check if we are in simulation mode - to run it add /SIMULTAION to end of the shortcut
          //if we have 6 args or more
          if (arguments.Length > 5)
          {
            //check if the args are /SIMULATION
            if (arguments[5] == "/SIMULATION")
            {
              //enter the app to simulation only mode, because Raspberri is not connected - disable 2 other modes
              SimulationOnlyMode = true;
              rb_Online.IsEnabled = false;
              rb_StandAlone.IsEnabled = false;
              //update the main mode of the elrevan, and the flag
              ChangeMainMode(MainMode.Simulation_Auto);
              // Set after the mode change so the Checked handler sees the mode already set and
              // returns without work.
              rb_SimAuto.IsChecked = true;
              //write that we are in simulation mode only and because of this we can only run it in auto
              tb_man.Text += "    " + Elrevan.Properties.Resources.LoadedInSimulation +
                             '\r'; // if we are here the main class isn't initialize and we can use this
              // SendDataToSqlFlag is still false here, so ChangeMainMode logs nothing and this
              // call writes the only start record.
              SendDataToSqlServer("Start mode - simulation");
            }
              // start the elrevan mod as regular, with the 4 arguments
            else
            {
              ChangeMainMode(MainMode.Online);
              rb_Online.IsChecked = true;
              SendDataToSqlServer("Start mode - online");
            }
          }

            //if we have only 4 args
          else
          {
            //start the elrevan mod as regular, with the 4 arguments
            ChangeMainMode(MainMode.Online);
            rb_Online.IsChecked = true;
            SendDataToSqlServer("Start mode - online");
          }
        }
        catch (Exception)
        {
          MessageBox.Show(Elrevan.Properties.Resources.ErrorCmdArg, Elrevan.Properties.Resources.AppName);
          Environment.Exit(0);
        }


        //manager - tray lights
        imgIndicatorManager.Source = new System.Windows.Media.Imaging.BitmapImage(
            new Uri(@"Images/opencim_mngr_yellow.png", UriKind.RelativeOrAbsolute));
        imgIndicatorManager.ToolTip = Elrevan.Properties.Resources.ToolTipManLight_wait;

        //set ini path to lable that will show the entire IniFile
        int IniLabel_MaxLength = 56;
        // Keeps the tail of a long path: an 80-character path shows as ".... " plus its last 56
        // characters.
        if (IniFile.Length > IniLabel_MaxLength)
          lblIniFileLocation.Content = ".... " + IniFile.Substring(IniFile.Length - IniLabel_MaxLength, IniLabel_MaxLength);
        else
          lblIniFileLocation.Content = IniFile;
      }
      else
      {
        //start the elrevan mod as stand alone, without args
        RealStandAloneMode = true;
        ChangeMainMode(MainMode.Stand_Alone);
        rb_Online.IsEnabled = false;
        rb_SimAuto.IsEnabled = false;
        rb_SimManual.IsEnabled = false;
        rb_StandAlone.IsChecked = true;
        lblIniFileLocation.Content = Elrevan.Properties.Resources.AdrNotExist;
        lblAddress.Content = "";
        lblIPaddrTitle.Content = "";
        SendDataToSqlServer("Start mode - stand_alone");
      }


      //camera ini file
      if (RealStandAloneMode)
      {
        // Stand-alone runs have no cell ini, so the camera settings live in a per-assembly ini
        // under the common application data folder, created on first run.
        if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dranolix\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name))
        {
          Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dranolix\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
        }

        String CamIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dranolix\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".ini";
        CamIniFile = new IniFileInterface(CamIniFilePath);
      }
      else
      {
        CamIniFile = new IniFileInterface(null);
      }

      if (!RealStandAloneMode)
      {
        // open workstation ini and get the map ini adrr
        WsIniFile = new IniFileInterface(IniFile);
        string path = WsIniFile.Read("CimMapPath", "Networking");
        // Only the part from "SETUP" onward is kept and hung under the parent of the current
        // folder. Example: current folder C:\Cell\Bin and CimMapPath X:\Old\SETUP\Map.ini give
        // C:\Cell\SETUP\Map.ini. Without "SETUP" the path stays null.
        int SetupIndex = path.IndexOf("SETUP");
        if (SetupIndex >= 0)
        {
          int LastSlashIndex = Directory.GetCurrentDirectory().LastIndexOf("\\", StringComparison.Ordinal);
          MapIniFilePath = Directory.GetCurrentDirectory().Substring(0, LastSlashIndex + 1);
          MapIniFilePath += path.Substring(SetupIndex);
        }
      }

      //online mode - map ini
      if (!RealStandAloneMode)
      {
        //global ini file, we get the ports and ip adrr from it
        MapIniFile = new IniFileInterface(MapIniFilePath);
        // The cell cannot run without the map, so the program ends here.
        if (!MapIniFile.FileExist())
        {
          MessageBox.Show(Elrevan.Properties.Resources.ErrorMapIni, Elrevan.Properties.Resources.AppName);
          Environment.Exit(0);
        }

        //get from map ini the ip address of the manager and the port to the manager
        string tempIpManager = MapIniFile.Read("RemoteIP", "COMMMANAGER"); // manager ip
        string tempPortManager = MapIniFile.Read("RemotePort", "COMMMANAGER"); // manger port

        string tempIpFromCamIni = CamIniFile.Read("WsIp", null);
        // An empty key is written so the entry shows up in the file for the user to fill in; the
        // empty value is still passed on.
        if (tempIpFromCamIni == "")
          CamIniFile.Write("WsIp", "", null);


        int PortManager;
        // A port that does not parse is left as 0.
        int.TryParse(tempPortManager, out PortManager);
        //build a communciation link
        ManagerCommClass = new ManagerComm(tempIpManager, PortManager, WorkstationIndex, tempIpFromCamIni);

        //write to map ini file (to the Com WS
        MapIniFile.Write("RemoteIP", ManagerCommClass.IpAddressWs.ToString(), "COMM" + WorkstationName);
        MapIniFile.Write("RemotePort", ManagerCommClass.PortNumWs.ToString(), "COMM" + WorkstationName);
        MapIniFile.Write("RemoteType", "VB", "COMM" + WorkstationName);
        lblAddress.Content = ManagerCommClass.IpAddressWs.ToString() + ":" + ManagerCommClass.PortNumWs;
        // The listener thread has left ServerMode.Start before the first GUI tick, so the
        // announcement goes out here, once the map ini holds this workstation's address.
        SendMessageToManager(RespondMessage.DeviceReady);
      }

      //event at close (x)
      Closing += OnWindowClosing;

      // called when the connection manger comm data arrived - only if not in stand alone mode
      if (!RealStandAloneMode)
      {
        GUIUpdateTimer = new DispatcherTimer();
        //timer interuubt
        GUIUpdateTimer.Tick += GUIUpdateTimer_Tick;
        // Polls every 10 ms the flags that ManagerComm sets. The handler runs on the UI thread, so
        // it may touch controls directly.
        GUIUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
        GUIUpdateTimer.Start();
      }

      ////QCR timer
      QCROneSecTimer = new DispatcherTimer();
      QCROneSecTimer.Tick += QCRTimer_Tick;
      // One tick a second, so QCRDelayCounter counts seconds: with QCRDelayInSec at 5 the request
      // fires on the seventh tick, about 7 s after the timer starts.
      QCROneSecTimer.Interval = new TimeSpan(0, 0, 1);

      //Camerad watch dog
      if (!SimulationOnlyMode)
      {
        CameraConnectionWatchDog = new DispatcherTimer();
        //timer interuubt
        CameraConnectionWatchDog.Tick += CameraConnectionWatchDog_Tick;
        // The first connection attempt happens only after this 5 s interval.
        CameraConnectionWatchDog.Interval = new TimeSpan(0, 0, 5);
        CameraConnectionWatchDog.Start();
        tb_man.Text += "   " + Elrevan.Properties.Resources.LogWaitForCameraInit + '\r';
      }

      //flag used to write to SQL a server that this elrevan is running
      SendDataToSqlFlag = true;
    }

    /// <summary>
    ///   handle the stand alone button
    /// </summary>
    /// <param name="sender">defualt pram</param>
    /// <param name="e">defualt pram</param>
    private void btn_listen_Click(object sender, RoutedEventArgs e)
    {
      //is the connection is createnew?
      if (CamConnectionClass != null)
      {
        //set QCR source
        QcrFromManager = false;
        //reset delay counter
        QCRDelayCounter = 0;
        //swith the camera mode and check return
        if (CamConnectionClass.SetCameraMode(2).Contains("1"))
        {
          //disable the watch dog
          CameraConnectionWatchDog.Stop();
          //start timer event - we want to start the QCR after a delay
          QCROneSecTimer.Start();
        }
        else
        {
          // writing that there is an error
          tb_man.Text += "   " + Elrevan.Properties.Resources.ErrorInSightConnect + '\r';
        }
      }
    }

    /// <summary>
    ///   handler of the window closing event
    /// </summary>
    /// <param name="sender">param</param>
    /// <param name="e">param</param>
    public void OnWindowClosing(object sender, EventArgs e)
    {
    }

    /// <summary>
    ///   the function open the camera connection
    /// </summary>
    public void ConnectToCamera()
    {
      //get ip and port from cam_ini file
      string CamIp = CamIniFile.Read("IpCamera", null);
      string CamPort = CamIniFile.Read("PortCamera", null);

      //if ip or port is empty
      while (CamIp == "" || CamPort == "")
      {
        //open config user interface (gui) window, modal
        Create_Cam_Ini myGUI = new Create_Cam_Ini(CamIniFile);
        // The watchdog pauses while the dialog is open, so its ticks open no second dialog.
        CameraConnectionWatchDog.Stop();
        bool? Did_the_User_close = myGUI.ShowDialog();
        CameraConnectionWatchDog.Start();

        //if the user canceled the window - stop
        if (Did_the_User_close == false)
        {
          // On cancel CamConnectionClass stays null, so the next watchdog tick calls this method
          // again.
          return;
        }
        CamIp = CamIniFile.Read("IpCamera", null);
        CamPort = CamIniFile.Read("PortCamera", null);
      }

      // creat connection to camera
      int PortCamera;
      int.TryParse(CamPort, out PortCamera);
      CamConnectionClass = new CameraConnection(CamIp, PortCamera);

      //if the ini file dont have the username and password value, add them, else get them to cam object
      string TempUserName = CamIniFile.Read("FtpUserName", null);
      string TempPassword = CamIniFile.Read("FtpPassword", null);
      // Missing FTP entries are written empty so the keys exist in the file for editing.
      if (TempUserName != "")
        CamConnectionClass.ftpUsername = TempUserName;
      else
        CamIniFile.Write("FtpUserName", "", null);
      if (TempPassword != "")
        CamConnectionClass.ftpPassword = TempPassword;
      else
        CamIniFile.Write("FtpPassword", "", null);

      //get the list of the job on the camera - create JobClass first
      JobsClass = new JobsManager();
      JobsClass.ConnectionClass = CamConnectionClass;

      //if there no connection on all the connectins (ftp, xml, tlnt)
      if (!CamConnectionClass.CheckConnection())
      {
        //set status flag
        CamereCommStatus = CameraConnectionMode.ConnectionFailed;
        //red light
        imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(
            new Uri(@"Images/cam_red.png", UriKind.RelativeOrAbsolute));
        imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Red;

        //write to user
        tb_man.Text += "   " + Elrevan.Properties.Resources.ErrorCameraConnect + '\r';
        //disable test button
        btn_TestCamera.IsEnabled = false;                                       //dissable the test botton

        // With no link, QCR requests fall back to simulation: in the cell the mode becomes
        // Simulation_Auto and every request is answered Pass.
        SimulationOnlyMode = true;  // can not connect to camera, rest to simulation only

        //if we are not in stand alone mode - change to simulation
        if (!RealStandAloneMode)
          ChangeMainMode(MainMode.Simulation_Auto);
      }
      //if we have a connection
      else
      {
        //set status flag
        CamereCommStatus = CameraConnectionMode.Connected;
        //yellow light - only xml and ftp connections
        imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(
            new Uri(@"Images/cam_yellow_line.png", UriKind.RelativeOrAbsolute));
        imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Yellow;

        // Cleared so Window_Closing restores the camera mode on exit.
        SimulationOnlyMode = false;
        //if we are not in stand alone mode - change to online
        if (!RealStandAloneMode)
          ChangeMainMode(MainMode.Online);
      }
    }

    /// <summary>
    ///   try to connect to telnet interface.
    /// </summary>
    private void TryReConnectToTelnet()
    {
      if (CamConnectionClass.SetCameraMode(1).Contains("1"))
      {
        UpdateJobsList();
        imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images/cam_green.png", UriKind.RelativeOrAbsolute));
        imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Green;
        CamereCommStatus = CameraConnectionMode.TelNetConnected;
        btn_TestCamera.IsEnabled = true;
      }
    }

    /// <summary>
    ///   event gerenarted by the watch dog timer obj, that check every x sec the connection with the camera
    /// </summary>
    /// <param name="sender">pram</param>
    /// <param name="e">pram</param>
    private void CameraConnectionWatchDog_Tick(object sender, EventArgs e)
    {
      //if we didnt find the in sight exe
      if (DidntFindInSightExe)
        return;

      //check if the camera connection is initilze                                                             
      if (CamConnectionClass != null)
      {
        //check if we have any connection (ftp and/or XMl)
        if (CamConnectionClass.CheckConnection())
        {
          //and if the connection did not fail before
          if (CamereCommStatus != CameraConnectionMode.ConnectionFailed)
          {
            //set to telnet 
            if (CamereCommStatus != CameraConnectionMode.TelNetConnected)
            {
              // Runs mode 1, mode 2, then mode 1 again, and an empty reply counts as success.
              // After TelNetConnected is set this block is skipped while the link holds.
              string SetCamera = CamConnectionClass.SetCameraMode(1);
              //if we sucess - or if we dont have any respond
              if (SetCamera == "" || SetCamera.Contains("1"))
              {
                //and set it to 2
                SetCamera = CamConnectionClass.SetCameraMode(2);
                //if we sucess
                if (SetCamera == "" || SetCamera.Contains("1"))
                {
                  //set to telnet 
                  CamConnectionClass.SetCameraMode(1);
                  //update list of job available on the camera
                  UpdateJobsList();
                  //update the indicator
                  imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images/cam_green.png", UriKind.RelativeOrAbsolute));
                  imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Green;
                  tb_man.Text += "   " + Elrevan.Properties.Resources.Mess_CameraConnect + '\r';
                  CamereCommStatus = CameraConnectionMode.TelNetConnected;
                  btn_TestCamera.IsEnabled = true;
                }
                else
                {
                  //Telnet connection failed
                  imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images/cam_yellow_line.png", UriKind.RelativeOrAbsolute));
                  imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Yellow;
                  CamereCommStatus = CameraConnectionMode.TelNetFailed;
                  btn_TestCamera.IsEnabled = false;
                  return;
                }
              }
              else
              {
                //Telnet connection failed
                imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images/cam_yellow_line.png", UriKind.RelativeOrAbsolute));
                imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Yellow;
                CamereCommStatus = CameraConnectionMode.TelNetFailed;
                btn_TestCamera.IsEnabled = false;
                return;
              }
            }
          }
          else
          {
            // if not, try to connect again using the ConnectToCamera()
            ConnectToCamera();
            return;
          }
        }
        else
        {
          //if the connection was not marked as failed yet
          if (CamereCommStatus != CameraConnectionMode.ConnectionFailed)
          {
            //red light

            CamereCommStatus = CameraConnectionMode.ConnectionFailed;
            imgIndicatorCamera.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri(@"Images/cam_red.png", UriKind.RelativeOrAbsolute));
            imgIndicatorCamera.ToolTip = Elrevan.Properties.Resources.ToolTipCamLight_Red;

            //write to user
            tb_man.Text += "   " + Elrevan.Properties.Resources.ErrorCameraConnect + '\r';
          }
          //disable test button
          btn_TestCamera.IsEnabled = false;
        }
      }
      else
      {
        //no connection object yet - create the connection
        ConnectToCamera();
      }
    }

    // called when the connection manger comm data arrived
    /// <summary>
    ///   connection to the sensor , check for data in manager comm and return true if data arrived/update the Gui
    /// </summary>
    /// <param name="sender">pram</param>
    /// <param name="e">pram</param>
    private void GUIUpdateTimer_Tick(object sender, EventArgs e)
    {
      // check if to open the listen again - 2 = data has arrive flag.
      if (ManagerCommClass.InputFlag) // did data has arrive
      {
        //handle the msg that arrived
        ManagerCommClass.InputFlag = false;
        // The flag is cleared before processing, so a message that arrives during handling is
        // picked up on a later tick.
        ManagerMessageProcess(ManagerCommClass.MessageData);
      }

      //change in mode of the manager comm class
      if (ManagerCommClass.ModeChangeFlag)
      {
        // Cleared before the switch for the same reason. WaitForReOpen rearms the listener; the
        // other states need nothing.
        ManagerCommClass.ModeChangeFlag = false;
        switch (ManagerCommClass.mode)
        {
          case ServerMode.Off:
            break;
          case ServerMode.Start:
            SendMessageToManager(RespondMessage.DeviceReady);
            break;
          case ServerMode.Waiting:
            break;
          case ServerMode.WaitForReOpen:
            ManagerCommClass.WaitForNewMessage();
            break;
          case ServerMode.Closing:
            break;
        }
      }
    }

    /// <summary>
    ///   Qcr timer event - count the delay ticks and then ask the camera for a Qcr
    /// </summary>
    /// <param name="sender">pram for event</param>
    /// <param name="e">pram for event</param>
    private void QCRTimer_Tick(object sender, EventArgs e)
    {
      // The counter must exceed the limit, so it runs 0 to 6 before the request; starting it at 0
      // each time gives every request the same delay.
      if (QCRDelayCounter > QCRDelayInSec)
      {
        //request for QCR
        int QcrRespon = CameraRequest();

        //stop the timer
        QCROneSecTimer.Stop();

        //restore to telenet mode
        CamConnectionClass.SetCameraMode(1);

        //attach watch dog
        CameraConnectionWatchDog.Start();

        //if we got the key to waiting for the result from QCR, then we should write it to the manager
        if (QcrFromManager)
        {
          //if result is 1 pass
          if (QcrRespon == 1)
          {
            SendMessageToManager(RespondMessage.Pass);
          }

          //if result is 0 fail
          else if (QcrRespon == 0)
          {
            SendMessageToManager(RespondMessage.Fail);
          }

          //if result is -1 error
          else if (QcrRespon == -1)
          {
            SendMessageToManager(RespondMessage.QCR_Error);
          }
        }
      }
      else
      {
        //add one to conter
        QCRDelayCounter++;
      }
    }

    /// <summary>
    ///   ask the camera for a QCR
    /// </summary>
    /// <returns>send back QCR</returns>
    private int CameraRequest()
    {
      string Result = CamConnectionClass.ConnectTocameraPort();

      // "1" is tested before "0", so a reply holding both digits, such as "10", counts as a pass.
      if (Result.Contains("1"))
      {
        //in SETUP mode
        if (QcrFromManager)
          tb_man.Text += "   " + Elrevan.Properties.Resources.QCRResPass + '\r';
        //in TEST mode
        else
          tb_man.Text += "   " + Elrevan.Properties.Resources.TestResPass + '\r';
        return 1;
      }

      if (Result.Contains("0"))
      {
        //in SETUP mode
        if (QcrFromManager)
          tb_man.Text += "   " + Elrevan.Properties.Resources.QCRResFail + '\r';
        //in TEST mode
        else
          tb_man.Text += "   " + Elrevan.Properties.Resources.TestResFail + '\r';
        return 0;
      }
      // Only the exact text "PortErr" gets the port message; any other reply with neither digit
      // falls through to the generic error, and both give -1.
      if (Result == "PortErr")
      {
        tb_man.Text += "   " + Elrevan.Properties.Resources.ErrorPortNotAvailable + '\r';   // went wring , or we are not connected - or cant
        return -1;
      }
      else
      {
        tb_man.Text += "   Unkown Error Recived" + '\r';
        return -1;
      }
    }

    /// <summary>
    ///   handle the login msg of the msg from the manager@
    /// </summary>
    /// <param name="InputMessageData">data that arrived from the manager</param>
    private void ManagerMessageProcess(RecivedMessage InputMessageData)
    {
      // The sender match is exact and case-sensitive.
      if (InputMessageData.SenderName == "MANAGER")
      {
        //#########################################
        //##############INITIALZE MESSAGE
        //#########################################
        if (InputMessageData.Message.Contains("INITIALIZE"))
        {
          tb_man.Text += "   " + Elrevan.Properties.Resources.Mess_recive + Elrevan.Properties.Resources.Mess_initial + '\r';
          imgIndicatorManager.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images/opencim_mngr_green.png", UriKind.RelativeOrAbsolute));
          imgIndicatorManager.ToolTip = Elrevan.Properties.Resources.ToolTipManLight_connect;
        }

        //#########################################
        //##############QCR MESSAGE
        //#########################################
        else if (InputMessageData.Message.Contains("QCR"))
        {
          //write resp to log
          tb_man.Text += "   " + Elrevan.Properties.Resources.Mess_recive + Elrevan.Properties.Resources.Mess_Recive_QCR + '\r';

          // Stand_Alone has no case here, so a QCR request in that mode gets no reply.
          switch (Mode)
          {
            case MainMode.Online:
              // No camera object yet (setup cancelled, or before the first watchdog tick).
              if (CamConnectionClass == null)
              {
                tb_man.Text += "   " + Elrevan.Properties.Resources.ErrorCameraConnect + '\r';
                SendMessageToManager(RespondMessage.QCR_Error);
                break;
              }
              //get job number
              string NewJobNumber = GetJobFromMessage(InputMessageData.Message);
              string JobRespond = "";
              int count = 15;
              //try to set the job until the camera responds
              for (; JobRespond == "" && count > 0; count--)
              {
                JobRespond = SetSelectedJobID(NewJobNumber);
              }

              if (JobRespond.Contains("1"))
              {
                //set vars
                QcrFromManager = true;
                QCRDelayCounter = 0;
                //stop watch dog
                CameraConnectionWatchDog.Stop();
                //start timer
                QCROneSecTimer.Start();
              }
              //wrong job number
              else if (JobRespond.Contains("-2") || JobRespond == "")
              {
                tb_man.Text += "   " + Elrevan.Properties.Resources.LogErrorMissingJob + '\r';
                SendMessageToManager(RespondMessage.QCR_Error);
              }

              //switch the camera mode until the camera responds
              string ModeRespond = "";
              count = 15;
              // This switch to mode 2 runs whatever the job result was, so a failed job and a
              // failed switch each send their own QCR_Error.
              for (; ModeRespond == "" && count > 0; count--)
              {
                ModeRespond = CamConnectionClass.SetCameraMode(2);
              }
              if (!ModeRespond.Contains("1"))
              {
                tb_man.Text += "   " + Elrevan.Properties.Resources.LogErrorCamOnFailing + '\r';
                SendMessageToManager(RespondMessage.QCR_Error);
              }
              break;


            // The other mode buttons are locked so the mode cannot change while a manual answer is
            // pending; the Pass and Fail handlers unlock them.
            case MainMode.Simulation_Man:
              tb_man.Text += "   " + Elrevan.Properties.Resources.LogAskForManResult + '\r';
              btn_manual_Pass.IsEnabled = true;
              btn_manual_Fail.IsEnabled = true;
              btn_manual_Pass.BorderBrush = GreenBrush;
              btn_manual_Fail.BorderBrush = RedBrush;
              btn_manual_Pass.Background = WhiteBrush;
              btn_manual_Fail.Background = WhiteBrush;

              rb_Online.IsEnabled = false;
              rb_SimAuto.IsEnabled = false;
              rb_StandAlone.IsEnabled = false;
              break;

            case MainMode.Simulation_Auto:
              tb_man.Text += "   Auto Pass" + '\r';
              SendMessageToManager(RespondMessage.Pass);
              break;
          }
        }
      }
      else
      {
        tb_man.Text += "   Recive: (Unknown message)" + InputMessageData.FullString + '\r';
        // Backup for the case where SenderName did not parse as "MANAGER" but the raw text still
        // carries the initialize request; the manager light still turns green.
        if (InputMessageData.FullString.Contains("MANAGER") && InputMessageData.FullString.Contains("INITIALIZE")) // garbage
        {
          tb_man.Text += "   garbage: " + Elrevan.Properties.Resources.Mess_recive + Elrevan.Properties.Resources.Mess_initial + '\r';
          imgIndicatorManager.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images/opencim_mngr_green.png", UriKind.RelativeOrAbsolute));
          imgIndicatorManager.ToolTip = Elrevan.Properties.Resources.ToolTipManLight_connect;
        }
      }
    }

    /// <summary>
    ///   ok - send to manager the RespondMessage (Pass)
    /// </summary>
    /// <param name="sender">pram</param>
    /// <param name="e">pram</param>
    private void btn_manual_Pass_Click(object sender, RoutedEventArgs e)
    {
      //send the message
      SendMessageToManager(RespondMessage.Pass);
      //disable button and change color to gray - return online mode
      btn_manual_Pass.IsEnabled = false;
      btn_manual_Fail.IsEnabled = false;
      btn_manual_Pass.BorderBrush = GrayBrush;
      btn_manual_Fail.BorderBrush = GrayBrush;
      rb_Online.IsEnabled = true;
      rb_SimAuto.IsEnabled = true;
      rb_StandAlone.IsEnabled = true;
    }

    /// <summary>
    ///   ok - send to maneger the RespondMessage (Fail)
    /// </summary>
    /// <param name="sender">pram</param>
    /// <param name="e">pram</param>
    private void btn_manual_Fail_Click(object sender, RoutedEventArgs e)
    {
      //send the message
      SendMessageToManager(RespondMessage.Fail);
      //disable button and change color to gray  - return online mode
      btn_manual_Pass.IsEnabled = false;
      btn_manual_Fail.IsEnabled = false;
      btn_manual_Pass.BorderBrush = GrayBrush;
      btn_manual_Fail.BorderBrush = GrayBrush;
      rb_Online.IsEnabled = true;
      rb_SimAuto.IsEnabled = true;
      rb_StandAlone.IsEnabled = true;
    }

    /// <summary>
    ///   build msg to be send for manager <br /> accourding to enume sent.
    /// </summary>
    /// <param name="mes">enume for type of sending - will handle by the manager</param>
    private void SendMessageToManager(RespondMessage mes)
    {
      string message = "";
      switch (mes)
      {
        case RespondMessage.DeviceReady:
          // Every message has the form "VB //cs 3//on 1//idwm 2195//sch <port>//sip <ip>//sname
          // RVP2//mess Pass//" for channel 3. Pass, Fail and ERROR share one id and differ only in
          // the text after mess.
          message = "VB //cs " + ChannelNum.ToString();
          message += "//on 1";
          message += "//idwm 2358";
          message += "//sch " + ManagerCommClass.PortNumWs.ToString();
          message += "//sip " + ManagerCommClass.IpAddressWs;
          message += "//sname " + WorkstationName;
          message += "//mess DEVICEISREADY//";
          tb_man.Text += "   Send: DEVICEISREADY" + '\r';
          break;

        case RespondMessage.Pass:
          message = "VB //cs " + ChannelNum.ToString();
          message += "//on 1";
          message += "//idwm 2195";
          message += "//sch " + ManagerCommClass.PortNumWs.ToString();
          message += "//sip " + ManagerCommClass.IpAddressWs;
          message += "//sname " + WorkstationName;
          message += "//mess Pass//";
          tb_man.Text += "   Send: Pass QCR" + '\r';
          break;

        case RespondMessage.Fail:
          message = "VB //cs " + ChannelNum.ToString();
          message += "//on 1";
          message += "//idwm 2195";
          message += "//sch " + ManagerCommClass.PortNumWs.ToString();
          message += "//sip " + ManagerCommClass.IpAddressWs;
          message += "//sname " + WorkstationName;
          message += "//mess Fail//";
          tb_man.Text += "   Send: Fail QCR" + '\r';
          break;

        case RespondMessage.QCR_Error:
          message = "VB //cs " + ChannelNum.ToString();
          message += "//on 1";
          message += "//idwm 2195";
          message += "//sch " + ManagerCommClass.PortNumWs.ToString();
          message += "//sip " + ManagerCommClass.IpAddressWs;
          message += "//sname " + WorkstationName;
          message += "//mess ERROR//";
          tb_man.Text += "   Send: Error in QCR" + '\r';
          break;

        case RespondMessage.DeviceOff:
          message = "VB //cs " + ChannelNum.ToString();
          message += "//on 1";
          message += "//idwm 2359";
          message += "//sch " + ManagerCommClass.PortNumWs.ToString();
          message += "//sip " + ManagerCommClass.IpAddressWs;
          message += "//sname " + WorkstationName;
          message += "//mess DEVICEISOFF//";
          tb_man.Text += "   Send: Closing elrevan" + '\r';
          break;
      }

      //send the msg
      if (!ManagerCommClass.SendMessage(message))
      {
        tb_man.Text += "   " + Elrevan.Properties.Resources.ErrorInSendMessage + '\r';
      }
    }

    /// <summary>
    ///   parse  the visi job success rate and retture of serror, only used in manual mode of elrevan without communication
    /// </summary>
    /// <param name="mess">string data to parse</param>
    /// <returns>int for succees rate</returns>
    private int GetSuccessRateFromMessage(string mess)
    {
      string[] parms, y;
      int prm = -1;

      //find relevant parm
      parms = mess.Split('/');
      foreach (string X in parms)
      {
        if (X.Contains("prm"))
        {
          y = X.Split(' ');
          if (y.Length != 2)
            break;
          prm = int.Parse(y[1].Substring(1));
          break;
        }
      }


      return prm;
    }

    /// <summary>
    ///   get all the list of jobs from the camera
    /// </summary>
    private void UpdateJobsList()
    {
      //get list of files from ftp
      List<string> JobsName = JobsClass.FindAllJobsOnTheCamera();

      //clear the gui box
      lb_JobsList.Items.Clear();

      //write each file and write the list
      foreach (string Item in JobsName)
      {
        lb_JobsList.Items.Add(Item);
      }
    }

    /// <summary>
    ///   parse the number of the job from the msg, if its bad the return will be empty
    /// </summary>
    /// <param name="mess">input msg to parse</param>
    /// <returns>srting with the number job id</returns>
    private string GetJobFromMessage(string mess)
    {
      string[] parms, y;
      string prm = "";

      //find relevant parm
      parms = mess.Split('/');
      foreach (string X in parms)
      {
        // The first "/"-separated part containing "fn" wins: "//fn 12//" gives "12". The result is
        // "" if there is no such part or it does not split into exactly two words.
        if (X.Contains("fn"))
        {
          y = X.Split(' ');
          if (y.Length != 2)
            break;
          prm = y[1];
          break;
        }
      }
      return prm;
    }

    /// <summary>
    ///   change the main 4 modes of elrevan - handle the gui also
    /// </summary>
    /// <param name="NewMode">new mode enume</param>
    private void ChangeMainMode(MainMode NewMode)
    {
      // Guards against nested calls while the controls are being updated; a request for the
      // current mode is also ignored, so radio events echoing it do nothing.
      if (DoNotReEnterFlag)
        return;
      if (NewMode == Mode)
        return;

      DoNotReEnterFlag = true;

      //handle the old main mode
      switch (Mode)
      {
        //online mode - disable rectungle
        case MainMode.Online:
          Bkg_Online.Visibility = Visibility.Hidden;
          rb_Online.Foreground = BlackBrush;
          break;

        //sim auto mode - disable rectungle
        case MainMode.Simulation_Auto:
          Bkg_SimAuto.Visibility = Visibility.Hidden;
          rb_SimAuto.Foreground = BlackBrush;
          break;

        //sim man mode - disable rectungle
        case MainMode.Simulation_Man:
          btn_manual_Pass.Visibility = Visibility.Hidden;
          btn_manual_Fail.Visibility = Visibility.Hidden;
          Bkg_SimMan.Visibility = Visibility.Hidden;
          rb_SimManual.Foreground = BlackBrush;
          break;

        //stand alone - disable rectungle
        case MainMode.Stand_Alone:
          lb_JobsList.IsEnabled = false;
          btn_TestCamera.Visibility = Visibility.Hidden;
          // Restores the full width that stand-alone narrowed for the jobs list.
          tb_man.Width = MessageBoxFullSize;
          lb_JobsList.Visibility = Visibility.Hidden;
          lb_JobsList.IsEnabled = false;
          Bkg_StandAlone.Visibility = Visibility.Hidden;
          rb_StandAlone.Foreground = BlackBrush;
          break;
      }

      //update
      Mode = NewMode;

      //handle the new mode
      switch (NewMode)
      {
        //online mode - enable rectungle
        case MainMode.Online:
          if (SendDataToSqlFlag)
            SendDataToSqlServer("new mode - online");
          btn_TestCamera.Visibility = Visibility.Hidden;
          Bkg_Online.Visibility = Visibility.Visible;
          rb_Online.Foreground = WhiteBrush;
          tb_man.Height = MainTextboxFullHeight;
          break;

        //sim auto mode - enable rectungle
        case MainMode.Simulation_Auto:
          if (SendDataToSqlFlag)
            SendDataToSqlServer("new mode - simulation_auto");
          btn_TestCamera.Visibility = Visibility.Hidden;
          Bkg_SimAuto.Visibility = Visibility.Visible;
          rb_SimAuto.Foreground = WhiteBrush;
          tb_man.Height = MainTextboxFullHeight;
          break;

        //sim man mode - enable rectungle
        case MainMode.Simulation_Man:
          if (SendDataToSqlFlag)
            SendDataToSqlServer("new mode - simulation_manual");
          btn_TestCamera.Visibility = Visibility.Hidden;
          btn_manual_Pass.Visibility = Visibility.Visible;
          btn_manual_Fail.Visibility = Visibility.Visible;
          btn_manual_Pass.IsEnabled = false;
          btn_manual_Fail.IsEnabled = false;
          btn_manual_Pass.BorderBrush = GrayBrush;
          btn_manual_Fail.BorderBrush = GrayBrush;
          Bkg_SimMan.Visibility = Visibility.Visible;
          rb_SimManual.Foreground = WhiteBrush;
          tb_man.Height = MainTextboxPartHeight;
          break;

        //stand alone - enable rectungle
        case MainMode.Stand_Alone:
          if (SendDataToSqlFlag)
            SendDataToSqlServer("new mode - stand_alone");
          lb_JobsList.IsEnabled = true;
          btn_TestCamera.Visibility = Visibility.Visible;
          // The test needs a camera object, so the button stays disabled until ConnectToCamera has
          // made one.
          if (CamConnectionClass == null)
            btn_TestCamera.IsEnabled = false;
          tb_man.Width = MessageBoxStandaloneSize;
          lb_JobsList.Visibility = Visibility.Visible;
          lb_JobsList.IsEnabled = true;
          Bkg_StandAlone.Visibility = Visibility.Visible;
          rb_StandAlone.Foreground = WhiteBrush;
          tb_man.Height = MainTextboxPartHeight;
          lb_JobsList.Height = MainTextboxPartHeight;
          break;
      }
      DoNotReEnterFlag = false;
    }

    /// <summary>
    ///   restore the camera mode and close the connection to the manager
    /// </summary>
    /// <param name="sender">pram</param>
    /// <param name="e">pram</param>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      //if we are not in simulation only mode, restore the camera mode
      if (!SimulationOnlyMode)
      {
        // The camera is returned to mode 2 only if a link was up.
        if (CamereCommStatus == CameraConnectionMode.Connected ||
            CamereCommStatus == CameraConnectionMode.TelNetConnected)
        {
          CamConnectionClass.SetCameraMode(2);
        }
      }

      if (ManagerCommClass != null)
      {
        //tell the manager that we are off
        SendMessageToManager(RespondMessage.DeviceOff);
        // The pauses give the DEVICEISOFF message time to leave before the listener closes;
        // closing blocks the window for about 1 s.
        Thread.Sleep(500);

        //close the udp comm with the manager
        ManagerCommClass.CloseListener();
        Thread.Sleep(500);
      }
    }

    /// <summary>
    ///   double click to one of the jobs from the list box
    /// </summary>
    /// <param name="sender">pram</param>
    /// <param name="e">pram</param>
    private void lb_JobsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (lb_JobsList.SelectedItem != null)
        SetSelectedJobID(lb_JobsList.SelectedItem.ToString());
    }

    /// <summary>
    ///   parse the string from the job that click and switch to the job
    /// </summary>
    /// <param name="JobName">text with the job name + id</param>
    /// <returns>the respond of the camera, empty if the job id is not valid</returns>
    private string SetSelectedJobID(string JobName)
    {
      int jobId = JobsClass.GetJobIdFromName(JobName);
      string res = "";
      //set new job
      if (jobId >= 1 && jobId <= 999)
      {
        res = CamConnectionClass.SetWorkingJob(jobId);
        tb_man.Text += "   " + Elrevan.Properties.Resources.LogJobDoubleClick + JobName + '\r';
      }

      return res;
    }

    private void rb_Online_Checked(object sender, RoutedEventArgs e)
    {
      ChangeMainMode(MainMode.Online);
    }

    private void rb_SimAuto_Checked(object sender, RoutedEventArgs e)
    {
      ChangeMainMode(MainMode.Simulation_Auto);
    }

    private void rb_SimManual_Checked(object sender, RoutedEventArgs e)
    {
      ChangeMainMode(MainMode.Simulation_Man);
    }

    private void rb_StandAlone_Checked(object sender, RoutedEventArgs e)
    {
      ChangeMainMode(MainMode.Stand_Alone);
    }

    private void btn_About_Click(object sender, RoutedEventArgs e)
    {
      AboutDialog About = new AboutDialog();
      About.ShowDialog();
    }

    private void btn_Help_Click(object sender, RoutedEventArgs e)
    {
      string UserManualPdf = "ElreVan_4.0_UserManual.pdf";
      // The manual is looked for next to the entry executable.
      string path = System.Reflection.Assembly.GetEntryAssembly().Location;
      int LastSlashIndex = path.LastIndexOf("\\", StringComparison.Ordinal);
      path = path.Substring(0, LastSlashIndex + 1);
      string full_path = path + UserManualPdf;
      if (File.Exists(full_path))
        System.Diagnostics.Process.Start(full_path);
      else
        MessageBox.Show(Elrevan.Properties.Resources.ErrorPdfFileMissing, Elrevan.Properties.Resources.AppName);
    }

    private void IniFile_DoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Opens the workstation ini with the program the shell assigns to it; in stand-alone mode
      // there is no such file.
      if (!RealStandAloneMode && File.Exists(IniFile))
        System.Diagnostics.Process.Start(IniFile);
    }

    //Auto scroll to end of Textblock when message arrives.
    private void tb_man_TextChanged(object sender, TextChangedEventArgs e)
    {
      tb_man.ScrollToEnd();
    }

    private bool SendDataToSqlFlag;
    private void SendDataToSqlServer(String Function)
    {
      SendDataToSqlServer(Function, " ");
    }

    private void SendDataToSqlServer(String Function, String AdditionalData)
    {
      String RVPName = "Elrevan 4.0";
      String MainExeName = "DataCollector.exe";
      String MainExeDir = "C:\\Program Files (x86)\\Dranolix\\DataCollector";
      String VersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

      // Logging is optional: without the collector executable the call does nothing.
      if (!File.Exists(MainExeDir + "\\" + MainExeName))
      {
        return;
      }

      System.Diagnostics.Process p = new System.Diagnostics.Process();
      System.Diagnostics.ProcessStartInfo Command = new System.Diagnostics.ProcessStartInfo
      {
        WorkingDirectory = MainExeDir,
        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
        FileName = MainExeName,
        Arguments = "&" + RVPName + "&" + Function + "&" + AdditionalData + "&" + VersionNumber
      };

      p.StartInfo = Command;
      // The process is started and not waited on, so its outcome never reaches this driver.
      p.Start();
      p.Dispose();
    }
  }
}
