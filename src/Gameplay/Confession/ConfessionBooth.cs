/*
 * Runs one guest's confession visit as two cooperating async flows. ExecuteAsync is the guest's
 * side: it claims the booth and polls once per frame, draining patience while unserved. It ends
 * when the visit is served, or the guest leaves, runs out of patience, is cancelled, or the booth
 * is disabled. ServeAsync is the player's side: it plays a dialogue node and marks the visit
 * served on success. The shared fields link the two flows, and identity checks on _visit keep a
 * finished visit from clearing or completing a newer one.
 */
namespace _Project.Develop.Runtime.Gameplay.Confession {
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;
public class ConfessionBooth : MonoBehaviour, IInteractionAction, IServiceRequestSource {
    [SerializeField] private YarnDialogueService _dialogues;
    [SerializeField] private string _startNode = "TestConfession";
    private Guest _guest;
    /// <summary>
    /// Non-null while a guest holds the booth; a second guest is rejected until it is cleared.
    /// </summary>
    private CancellationTokenSource _visit;
    /// <summary>
    /// True while dialogue plays; it pauses patience drain and hides the booth from
    /// IsWaitingForPlayer.
    /// </summary>
    private bool _serving;
    private bool _served;

    /// <summary>
    /// A destroyed or missing guest counts as unoccupied.
    /// </summary>
    public bool IsOccupied => _guest is { IsDestroyed: false };
    public bool IsWaitingForPlayer => isActiveAndEnabled && IsOccupied && !_serving && !_served;
    public bool NeedsService => IsWaitingForPlayer;
    /// <summary>
    /// The visit token ends on caller cancellation or component destruction. Delta comes from
    /// Time.time between polls, floored at 0; frames at 1.00 and 1.02 spend 0.02 s of patience. The
    /// finally block resets shared state only if this visit still owns it, then cancels the token,
    /// which also aborts a dialogue ServeAsync linked to it.
    /// </summary>
    public async Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken) { cancellationToken.ThrowIfCancellationRequested(); if (context.Interactor is not Guest guest) return InteractionResult.Rejected("Это действие ожидания гостя."); if (!isActiveAndEnabled) return InteractionResult.Unavailable("Исповедальня отключена."); if (_visit != null) return InteractionResult.Rejected("Исповедальня занята."); using var visit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, destroyCancellationToken); try { _visit = visit; _guest = guest; _serving = false; _served = false; var previousTime = Time.time; Debug.Log("[Confession] Гость ждёт исповеди.", guest.Character); while (!_served) { visit.Token.ThrowIfCancellationRequested(); if (!guest.IsAvailable || !isActiveAndEnabled) return InteractionResult.Unavailable("Гость или исповедальня недоступны."); var now = Time.time; var deltaTime = Mathf.Max(0f, now - previousTime); previousTime = now; if (!_serving) { guest.SpendPatienceOverTime(GuestVisitNeeds.WaitPatiencePerSecond, deltaTime); if (!guest.Needs.HasPatience) return InteractionResult.Rejected("Гость не дождался исповеди."); } await Task.Yield(); } visit.Token.ThrowIfCancellationRequested(); if (!guest.IsAvailable) return InteractionResult.Unavailable("Гость недоступен."); Debug.Log("[Confession] Потребность в исповеди выполнена.", guest.Character); return InteractionResult.Success(); } finally { if (_visit == visit) { _visit = null; _guest = null; _serving = false; _served = false; } visit.Cancel(); } }
    /// <summary>
    /// Guest and visit are captured before awaiting, so later checks detect a replaced visit or a
    /// departed guest. The dialogue token is linked to the visit, so an ending visit cancels it.
    /// Only cancellation not requested by the caller becomes an Unavailable result, while the
    /// caller's own cancellation propagates.
    /// </summary>
    public async Task<InteractionResult> ServeAsync(CancellationToken cancellationToken) { cancellationToken.ThrowIfCancellationRequested(); if (!isActiveAndEnabled) return InteractionResult.Unavailable("Исповедальня отключена."); if (!IsWaitingForPlayer || _visit == null) return InteractionResult.Rejected("Сейчас никто не ждёт исповеди."); if (_dialogues == null) return InteractionResult.Failed("В исповедальне не назначен Yarn Dialogue Service."); if (_dialogues.IsBusy) return InteractionResult.Rejected("Уже идёт другой разговор."); var guest = _guest; var visit = _visit; _serving = true; try { using var operation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, visit.Token); var result = await _dialogues.PlayAsync(_startNode, operation.Token); operation.Token.ThrowIfCancellationRequested(); if (_visit != visit || !guest.IsAvailable) return InteractionResult.Unavailable("Гость уже покинул исповедальню."); if (result.IsSuccess) _served = true; return result; } catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) { return InteractionResult.Unavailable("Гость больше не ожидает исповеди."); } finally { if (_visit == visit) _serving = false; } }
    /// <summary>
    /// Cancels the active visit; ExecuteAsync also checks isActiveAndEnabled on each poll.
    /// </summary>
    private void OnDisable() => _visit?.Cancel();
}
}
