/*
 * Wraps ScoreManager's event-based requests as Tasks. Each method creates a TaskCompletionSource,
 * subscribes success and failure handlers to static ScoreManager events, starts the request and
 * returns the task. The first matching handler to run unsubscribes both handlers and completes the
 * task. Because the events are static and shared, handlers compare any parameters the event
 * carries with the request's, so results meant for other requests are ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

public static class ScoreManagerExtensions
{
	public static Task<Texture2D> LoadAvatarAsync(this ScoreManager scoreManager, string playerId, Vector2 dimensions)
	{
		var tcs = new TaskCompletionSource<Texture2D>();
		// A one-element array lets the handlers call an unsubscribe delegate that can only be
		// built after they exist, since it removes them.
		var unbindActionHack = new Action[1]; // to have a reference to itself
		Action<string, Texture2D> successAction = (playerIdResult, avatar) =>
		                                          {
			                                          // Results for other player ids are skipped, and the
			                                          // subscription stays in place for the matching one.
			                                          if (playerIdResult != playerId)
				                                          return;
			                                          // Unsubscribing first means no later event reaches
			                                          // SetResult or SetException on an already completed
			                                          // task, which would throw.
			                                          unbindActionHack[0]();
			                                          tcs.SetResult(avatar);
		                                          };
		Action<string> failureAction = playerIdResult =>
		                               {
			                               if (playerIdResult != playerId)
				                               return;
			                               unbindActionHack[0]();
			                               tcs.SetException(new Exception("Failed to load avatar"));
		                               };
		unbindActionHack[0] = () =>
		                      {
			                      ScoreManager.OnAvatarLoaded -= successAction;
			                      ScoreManager.OnAvatarNotLoaded -= failureAction;
		                      };
		// Handlers are attached before LoadAvatar so that an event raised during that call is not
		// missed.
		ScoreManager.OnAvatarLoaded       += successAction;
		ScoreManager.OnAvatarNotLoaded    += failureAction;

		scoreManager.LoadAvatar(playerId, dimensions);

		// If no event ever arrives for this player id, the task never completes and both handlers
		// stay subscribed.
		return tcs.Task;
	}

	public static Task<bool> AuthenticatePlayerAsync(this ScoreManager scoreManager)
	{
		var tcs = new TaskCompletionSource<bool>();
		var unbindActionHack = new Action[1];
		// The authentication events carry no identifier, so any authentication result completes
		// this task, even one triggered by another caller.
		Action successAction = () =>
		                       {
			                       unbindActionHack[0]();
			                       tcs.SetResult(true);
		                       };
		Action failureAction = () =>
		                       {
			                       unbindActionHack[0]();
			                       tcs.SetException(new Exception("Authentication failed"));
		                       };
		unbindActionHack[0] = () =>
		                      {
			                      ScoreManager.OnPlayerAuthenticated -= successAction;
			                      ScoreManager.OnPlayerNotAuthenticated -= failureAction;
		                      };
		ScoreManager.OnPlayerAuthenticated    += successAction;
		ScoreManager.OnPlayerNotAuthenticated += failureAction;

		scoreManager.AuthenticatePlayer();

		return tcs.Task;
	}

	public static Task<List<Score>> LoadLeaderboardScoresAsync(this ScoreManager scoreManager, ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope)
	{
		var tcs = new TaskCompletionSource<List<Score>>();
		var unbindActionHack = new Action[1];
		Action<ScoreType, ScoreRankType, ScoreTimeScope, List<Score>> successAction = (
			scoreTypeResult, scoreRankTypeResult, scoreTimeScopeResult, scores)
			=>
		{
			// All three request parameters must match. Two concurrent requests with identical
			// parameters both complete from the first matching event.
			if (scoreType != scoreTypeResult || scoreRankType != scoreRankTypeResult || scoreTimeScope != scoreTimeScopeResult)
				return;
			unbindActionHack[0]();
			tcs.SetResult(scores);
		};
		Action<ScoreType, ScoreRankType, ScoreTimeScope, string> failureAction = (
			scoreTypeResult, scoreRankTypeResult, scoreTimeScopeResult, error)
			=>
		{
			if (scoreType != scoreTypeResult || scoreRankType != scoreRankTypeResult || scoreTimeScope != scoreTimeScopeResult)
				return;
			unbindActionHack[0]();
			// The error string from the event becomes the exception message seen by awaiting code.
			tcs.SetException(new Exception(error));
		};
		unbindActionHack[0] = () =>
						  {
							  ScoreManager.OnLoadLeaderboardScoresSuccess -= successAction;
							  ScoreManager.OnLoadLeaderboardScoresFailed -= failureAction;
						  };
		ScoreManager.OnLoadLeaderboardScoresSuccess    += successAction;
		ScoreManager.OnLoadLeaderboardScoresFailed += failureAction;

		scoreManager.LoadLeaderboardScores(scoreType, scoreRankType, scoreTimeScope);

		return tcs.Task;
	}
}
