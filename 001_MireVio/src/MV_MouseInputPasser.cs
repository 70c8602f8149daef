/*
 * Streams mouse input each frame from the 2D process to the WELRONOR process over a TCP channel,
 * separate from the text IPC. On the 2D (sender) side, Update queues an input snapshot every
 * frame, and a background thread empties that queue into the channel every 10 ms. On the receiving
 * side, a read thread parses JSON envelopes into a second queue. A coroutine empties that queue at
 * the end of each frame, feeds the snapshots to WELRONORNetworkInput.AddFrame and shows or hides
 * the 3D cursor. Each queue is locked on itself while it is used. One cancellation token stops
 * setup and both threads, and OnDestroy waits up to a second for each before disposing the
 * channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using MireVio;
using MireVio.ModelViewer;
using MireVio.DualMonitorApplication;

/// <summary>
/// Code to receive and send mouse inputs from one process to another, with some conditionals based on the state of the other process
/// </summary>
public class MV_MouseInputPasser : MonoBehaviour
{
    [SerializeField] private NetworkCursor3D cursor3D;

    private DualMonitorApplicationBaseIPC dma;
    private InterProcessCommunicator ipc;
    private IModelViewer mvl;
    private IOcclusion2D3DSystem occlusion;

    /// <summary>
    /// Stays null until TCPSetupAsync succeeds; Update and both coroutines check it before using
    /// it.
    /// </summary>
    private TCPNetworkChannel inputChannel;
    /// <summary>
    /// The 2D side is Sender, and every other side is Receiver.
    /// </summary>
    private InterProcessCommunicator.Role inputRole;

    /// <summary>
    /// Starts as true, so the first frame spent off the panel counts as a change and updates the
    /// cursor.
    /// </summary>
    private bool isOverPanel = true;
    private bool isOverPanelChanged = false;



    Task startTask;
    CancellationTokenSource cancellation;
    Thread sendThread;
    Thread readThread;
    /// <summary>
    /// Update fills this queue on the main thread, and the send thread empties it.
    /// </summary>
    private Queue<WELRONORNetworkInput> sendQueue = new Queue<WELRONORNetworkInput>();
    /// <summary>
    /// The read thread fills this queue, and ReceiveCoroutine empties it on the main thread.
    /// </summary>
    private Queue<(WELRONORNetworkInput, DateTime)> nextInputFrames = new Queue<(WELRONORNetworkInput, DateTime)>();

    void Start()
    {
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene( gameObject.scene );
        ipc = dma.ipc;

        ipc.OnMessageReceived += OnRegularIPCMessage;

        mvl = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>( gameObject.scene );
        occlusion = ServiceLocator.Default.GetSystem<IOcclusion2D3DSystem>(true);

        if ( dma.Is2D )
            Cursor.visible = true;

        inputRole = dma.Is2D
            ? InterProcessCommunicator.Role.Sender
            : InterProcessCommunicator.Role.Receiver;

        // The same token is passed to TCPSetupAsync and to both worker threads.
        cancellation = new CancellationTokenSource();
        // The receiver connects at startup. The sender waits for "WELRONORWindowLoaded" so the
        // other side exists before it connects.
        if ( !inputRole.IncludesSender() )
            startTask = Task.Run( TCPSetupAsync );

        if ( inputRole.IncludesReceiver() )
            StartCoroutine( ReceiveCoroutine() );
    }

    private void OnDestroy()
    {
        if ( ipc != null )
            ipc.OnMessageReceived -= OnRegularIPCMessage;

        if ( cancellation != null )
        {
            // Cancel is called before the joins so that both thread loops see the request and
            // leave.
            cancellation.Cancel();
            cancellation.Dispose();
            cancellation = null;
        }
        
        // Waits at most one second for a setup that is still in progress.
        if ( startTask != null && !startTask.IsCompleted )
            Task.WaitAny( Task.Delay(1000), startTask );

        if ( sendThread != null )
        {
            sendThread.Join(1000);
            sendThread = null;
        }

        if ( readThread != null )
        {
            readThread.Join(1000);
            readThread = null;
        }

        if ( inputChannel != null )
        {
            inputChannel.Dispose();
            inputChannel = null;
        }
    }

    void Update()
    {
        // Sends only from the 2D side, in a built player, while the main window has focus and the
        // channel exists.
        if ( inputChannel == null || !dma.Is2D || UnityEngine.Application.isEditor || !Win32Utility.IsMainUnityBuildWindowFocused() ) return;
        bool pointerOverPanel = EventSystem.current.IsPointerOverGameObject();
        if ( pointerOverPanel != isOverPanel )
            isOverPanelChanged = true;
        isOverPanel = pointerOverPanel;
        
        if ( isOverPanelChanged )
        {
            isOverPanelChanged = false;
            // The cursor shows when there is no occlusion system or when the pointer is over a
            // panel. Otherwise it hides over the 3D view.
            Cursor.visible = (Application.isEditor || occlusion == null) || pointerOverPanel;
        }
        // Each snapshot carries the panel flag, so the receiving side can hide its 3D cursor.
        WELRONORNetworkInput message = WELRONORNetworkInput.CreateFromCurrentFrame(isOverPanel);
        lock ( sendQueue )
            sendQueue.Enqueue(message);
    }



    private void OnRegularIPCMessage( string message )
    {
        // Only the sender reacts: it starts its connection once the other window reports that it
        // has loaded.
        if ( message == "WELRONORWindowLoaded" && inputRole.IncludesSender() )
        {
            startTask = Task.Run(TCPSetupAsync);
            StartCoroutine( SendCoroutine() );
        }
    }

    
    
    
    async Task TCPSetupAsync()
    {
        try
        {
            // Both ports are shifted by 9 from the IPC ports; for example, a sender port of 5000
            // becomes 5009. Cancellation is swallowed quietly, and any other failure is logged and
            // leaves inputChannel null.
            inputChannel = await TCPNetworkChannel.Create( inputRole,
                ipc.senderPort + 9, ipc.receiverPort + 9,  // offset port usages by 9 just for crappyness
                cancellation.Token );
        }
        catch ( TaskCanceledException ) { }
        catch ( Exception e ) { Debug.LogException(e); }
    }

    void NetworkSendThread( object args )
    {
        CancellationToken cancelToken = (CancellationToken) args;
        Task cancelTask = Task.Delay(-1, cancelToken); // Task that cancels when cancelToken is canceled

        while ( !cancelToken.IsCancellationRequested )
        {
            try
            {
                // The lock is held while sending, so Update waits for a full drain before it can
                // enqueue.
                lock ( sendQueue )
                {
                    while ( sendQueue.TryDequeue(out WELRONORNetworkInput input) )
                    {
                        string message = input.AsMessageObjectString();
                        byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                        inputChannel.SendAsync( messageBytes, -1 );
                    }
                }
            }
            catch ( Exception e ) { Debug.LogException(e); }
            // Polls every 10 ms; snapshots that arrive in between are sent together on the next
            // pass.
            Thread.Sleep(10);
        }
    }
    
    void NetworkReadThread( object args )
    {
        CancellationToken cancelToken = (CancellationToken) args;
        Task cancelTask = Task.Delay(-1, cancelToken); // Task that cancels when cancelToken is canceled

        while ( !cancelToken.IsCancellationRequested )
        {
            try
            {
                Task<(byte[], DateTime)> receiveTask = inputChannel.ReceiveAsync();
                // When cancellation wins the race, the loop exits without touching the unfinished
                // receive. The thread waits here, so joining it waits for the loop to end.
                if ( Task.WhenAny(receiveTask, cancelTask).Result.IsCanceled )
                    break;
                (byte[] bytes, DateTime sendTime) = receiveTask.Result;
                // Decoded as UTF-8, the same encoding the send thread uses.
                string messageJSON = Encoding.UTF8.GetString(bytes);
                OnWELRONORMessageReceived(messageJSON, sendTime);
            }
            // The sending process closed its end, so no more frames can come.
            catch ( AggregateException e ) when ( e.InnerException is System.IO.EndOfStreamException ) { break; }
            catch ( Exception e ) {
                Debug.LogException(e); }
            Thread.Sleep(10);
        }
    }
    
    IEnumerator SendCoroutine()
    {
        // Waits until setup has finished, whether it succeeded or failed.
        while ( startTask == null || !startTask.IsCompleted )
            yield return null;
        // Setup failed and has logged why; there is no channel to send on.
        if ( inputChannel == null )
            yield break;
        
        sendThread = new Thread( NetworkSendThread );
        sendThread.Start( cancellation.Token );
    }

    IEnumerator ReceiveCoroutine()
    {
        while ( startTask == null || !startTask.IsCompleted )
            yield return null;
        if ( inputChannel == null )
            yield break;
        readThread = new Thread( NetworkReadThread );
        readThread.Start( cancellation.Token );

        // The queue is emptied once per frame, at the end of the frame.
        YieldInstruction wait = new WaitForEndOfFrame();
        
        while ( isActiveAndEnabled )
        {
            WELRONORNetworkInput latestFrame = null;
            lock ( nextInputFrames )
            {
                // Every queued snapshot is applied in order, but only the newest one decides the
                // cursor state.
                while ( nextInputFrames.TryDequeue(out (WELRONORNetworkInput inputFrame, DateTime time) next) )
                {
                    WELRONORNetworkInput.AddFrame(next.inputFrame);
                    latestFrame = next.inputFrame;
                    inputChannel.framesProcessed++;
                }
            }

            if ( latestFrame != null && cursor3D != null )
            {
                // Cursor is disabled when hovering over the panel
                bool enableCursor = !latestFrame.isOverPanel;
                cursor3D.enabled = enableCursor;
                cursor3D.cursorGameObject.SetActive(enableCursor);
            }
            yield return wait;
        }
    }
    
    void OnWELRONORMessageReceived( string message, DateTime sendTime )
    {
        try
        {
            // Messages are parsed in two steps: an envelope with a type and a data string, then
            // the data itself. Envelopes of other types are dropped.
            MV_LoadModel.MessageObject messageObject = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);

            if ( messageObject.type == "WELRONORNetworkInput" )
            {
                WELRONORNetworkInput input = JsonUtility.FromJson<WELRONORNetworkInput>(messageObject.data);
                lock ( nextInputFrames )
                    nextInputFrames.Enqueue((input, sendTime));
            }
        }
        catch ( Exception e )
        {
            Debug.LogError( $"Error from message:\n{message}" );
            Debug.LogException(e);
        }
    }
}
