/*
 * A popup with two toggles, recording and broadcasting, whose on/off state is held only by which
 * label objects are active. Open sets the labels from the caller's current state and stores four
 * callbacks. Each button click invokes the start or stop callback that matches the visible label,
 * then flips the labels. Open must run before any click for the callbacks to be set; null
 * callbacks are skipped.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using JumpBall.Http;
using JumpBall.Http.User;
using Honeti;

public class RecordPopup : CustomPopup {
	public GameObject startRecordText;
	public GameObject stopRecordText;
	public GameObject startRecordTick;
	public GameObject startBroadcastText;
	public GameObject stopBroadcastText;

	Action _startBAction = null;
	Action _stopBAction = null;
	Action _startRAction = null;
	Action _stopRAction = null;

	public RecordPopup(){
	}

	public void RecordBtDidClicked(){
		// A visible start label means recording is off, so this click calls the start callback;
		// the callback runs before the labels flip.
		if (startRecordText.GetActive ()) {
			if(_startRAction != null){
				_startRAction.Invoke();
			}
		} else {
			if(_stopRAction != null){
				_stopRAction.Invoke();
			}
		}
		startRecordText.SetActive (!startRecordText.GetActive ());
		stopRecordText.SetActive (!stopRecordText.GetActive ());
		// The tick follows the stop label, so it shows only while recording is on.
		startRecordTick.SetActive (stopRecordText.GetActive());
	}

	public void BroadcastBtDidClicked(){
		// Same pattern as recording: the visible label picks the callback, then both labels swap.
		if(startBroadcastText.GetActive()){
			if(_startBAction != null){
				_startBAction.Invoke();
			}
		}else{
			if(_stopBAction != null){
				_stopBAction.Invoke();
			}
		}
		startBroadcastText.SetActive (!startBroadcastText.GetActive ());
		stopBroadcastText.SetActive (!stopBroadcastText.GetActive ());
	}

	/// <summary>
	/// startBroadcast and startRecord say whether each activity is already running; true shows the
	/// stop label. All four stored callbacks are replaced, including with null.
	/// </summary>
	public void Open(bool startBroadcast, bool startRecord, Action startBAction, Action stopBAction, Action startRAction, Action stopRAction){
		if (startBroadcast) {
			startBroadcastText.SetActive (false);
			stopBroadcastText.SetActive (true);
		} else {
			startBroadcastText.SetActive(true);
			stopBroadcastText.SetActive(false);
		}
		if (startRecord) {
			startRecordText.SetActive (false);
			stopRecordText.SetActive (true);
			startRecordTick.SetActive(stopRecordText.GetActive ());
		} else {
			startRecordText.SetActive(true);
			stopRecordText.SetActive(false);
			startRecordTick.SetActive(stopRecordText.GetActive ());
		}

		_startBAction = startBAction;
		_stopBAction = stopBAction;
		_startRAction = startRAction;
		_stopRAction = stopRAction;


		Open ();
	}
}
