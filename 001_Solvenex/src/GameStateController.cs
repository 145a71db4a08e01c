/*
 * Keeps the current GameState in one lazily created shared instance. isPlaying is true only for
 * GameState.Play, and the state starts as the enum's default value.
 */
using UnityEngine;

namespace Solvenex {
	public class GameStateController {
		private GameState gameState;
		private static GameStateController gameStateController;
		private GameStateController(){
		}

		public static GameStateController getsSingleton(){
			if (gameStateController == null) {
				gameStateController = new GameStateController ();
			}
			return gameStateController;
		}
		//获取游戏状态
		public GameState getGameState(){
			return this.gameState;
		}
		//设置游戏状态
		public void setGameState(GameState state){
			this.gameState = state;
		}

		public bool isPlaying(){
			return this.gameState == GameState.Play;
		}
	}
}
