/*
 * A survey popup adding no behaviour to CustomPopup beyond an empty constructor.
 */
using UnityEngine;
using Honeti;

public class SurveyPopup : CustomPopup {

	public SurveyPopup(){
	}
}
