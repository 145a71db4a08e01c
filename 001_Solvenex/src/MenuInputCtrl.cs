/*
 * Switches input bindings between menu and gameplay for each controller listed in
 * GameSettingMgr.singleton.type_list, through the input controller of the DDSystem found on the
 * "system" object in Start. Each switch clears the current binds first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
	
	public class MenuInputCtrl : MonoBehaviour 
	{
		DDSystem ddSystem;
		// Use this for initialization
		void Start () 
		{
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }
		
		/// <summary>
		/// Passes true only when exactly one controller is listed; when none is listed,
		/// Controller_1 gets the menu setting with true.
		/// </summary>
		public void SetMenuButtom()
		{
			List<ControllerType> type_list = GameSettingMgr.singleton.type_list;
			ddSystem.inputCtrl.ClearBind(false);	
			if (type_list.Count	> 0)
			{
				for( int i = 0; i < type_list.Count	; ++i)
				{
					if(type_list.Count > 1)
						ddSystem.inputCtrl.SetMenuButtomSetting(type_list[i] ,false);

					else
						ddSystem.inputCtrl.SetMenuButtomSetting(type_list[i] ,true	);
				}
			}
			else
				ddSystem.inputCtrl.SetMenuButtomSetting(ControllerType.Controller_1	,true );

		}

		/// <summary>
		/// With an empty list, no device is set after the binds are cleared.
		/// </summary>
		public void SetGameButtom()
		{	
			List<ControllerType> type_list = GameSettingMgr.singleton.type_list;
			ddSystem.inputCtrl.ClearBind(true);	
			for( int i = 0; i < type_list.Count	; ++i)
			{
				if(type_list.Count > 1)
					ddSystem.inputCtrl.SetInputDevice(type_list[i] ,false);
				else
					ddSystem.inputCtrl.SetInputDevice(type_list[i] ,true	);


			}
		}
	}
}
