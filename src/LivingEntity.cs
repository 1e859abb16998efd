/*
 * Places, turns, moves and damages a grid-based actor on the map, using the inherited pm to reach
 * the map manager and HUD. Init copies the starting cell, snaps the transform and body rotation,
 * and resets health. MoveCharacter and RotateBody each start a coroutine that updates mapNode or
 * direction at once and then animates over time. While it runs, the coroutine holds
 * isCharacterMoving or isCharacterRotating true, and at the end it calls the virtual completion
 * hooks that subclasses override. TakeDamage subtracts health. The first time health reaches zero,
 * Die clears the map cell, stops every running coroutine and raises OnDeath.
 */
using UnityEngine;
using Zentabex;
using System;
using System.Collections;
using System.Collections.Generic;

public class LivingEntity : Entity, Zentabex.IDamageable
{
    public Transform body;

    public bool isCharacterMoving;
    public bool isCharacterRotating;

    public int startingHealth = 0;
    public int health = 0;
    public bool dead;
    public float moveDuration = 0.20f;
    public float rotationDuration = 0.20f;

    public event Action OnDeath;

    void Awake()
    {
        base.Awake();
    }

    public void Init(MapNode _mapNode, Direction _direction)
    {
        base.Init(_mapNode, _direction);
        // This passes the direction field, not the _direction argument, so the facing is whatever
        // that field holds after base.Init.
        SetPosition(_mapNode, direction);
        // startingHealth and health both default to 0, so an entity left at defaults dies from its
        // first positive hit.
        health = startingHealth;
    }

    public void SetPosition(MapNode _mapNode, Direction targetDirection)
    {
        // The coordinates are copied into the existing mapNode instead of replacing the reference,
        // so mapNode must already be non-null.
        mapNode.x = _mapNode.x;
        mapNode.y = _mapNode.y;
        SetDirection(targetDirection);
        gameObject.transform.position = pm.mm.GetPositionFromMapNode(mapNode);
    }

    public void SetDirection(Direction _direction)
    {
        // The mapping is Up 0, Right 90, Down 180, Left 270 degrees of yaw, and any other value
        // leaves identity. Only body is rotated; the root transform keeps its own rotation.
        Quaternion rotation = Quaternion.identity;
        if (_direction == Direction.Up)
        {
            rotation = Quaternion.Euler(0, 0, 0);
        }
        else if (_direction == Direction.Right)
        {
            rotation = Quaternion.Euler(0, 90, 0);
        }
        else if (_direction == Direction.Down)
        {
            rotation = Quaternion.Euler(0, 180, 0);
        }
        else if (_direction == Direction.Left)
        {
            rotation = Quaternion.Euler(0, 270, 0);
        }
        body.transform.rotation = rotation;

        this.direction = _direction;
    }

    public void MoveCharacter(int _x, int _y, bool force, bool isKnockBack, bool excuteCallback)
    {
        // This is the same as force || !isCharacterMoving. A forced move starts a second coroutine
        // even while one is running, and then both write transform.position.
        if ((!force && !isCharacterMoving) || force)
        {
            // Move requests on an inactive object are dropped without starting anything.
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(MoveCharacterCo(_x, _y, isKnockBack, excuteCallback));
            }
        }
    }

    IEnumerator MoveCharacterCo(int _x, int _y, bool isKnockBack, bool excuteCallback)
    {
        isCharacterMoving = true;

        // The logical cell changes before the animation starts, so map lookups see the destination
        // for the whole move.
        mapNode.x = _x;
        mapNode.y = _y;

        Vector3 initialPosition = transform.position;
        Vector3 targetPosition = pm.mm.GetPositionFromMapNode(mapNode);

        // Knockbacks always take a fixed 0.2 s, ignoring moveDuration.
        float moveTime = isKnockBack ? 0.2f : moveDuration;
        float percent = 0;
        // percent grows by deltaTime/moveTime each frame, and Lerp clamps values past 1 to the
        // target. For example, with 0.2 s at 60 fps each step is about 0.083, so the loop runs
        // about 13 frames.
        while (percent <= 1)
        {
            percent += Time.deltaTime * (1 / moveTime);
            transform.position = Vector3.Lerp(initialPosition, targetPosition, percent);
            yield return null;
        }

        // The flag is cleared before the hooks run, so a hook can start the next move without
        // being rejected.
        isCharacterMoving = false;

        // This hook runs after every move, whatever excuteCallback is.
        OnCharacterMoveCompleteAlways();

        if (excuteCallback)
        {
            OnCharacterMoveComplete();
        }
    }

    public virtual void OnCharacterMoveCompleteAlways()
    {

    }

    public virtual void OnCharacterMoveComplete()
    {

    }

    public virtual void OnCharacterRotateComplete()
    {

    }

    public void RotateBody(Direction _direction, float duration, bool hasDirection, bool excuteCallback)
    {
        // Unlike MoveCharacter there is no force option, so a rotation requested while one is
        // running is dropped.
        if (!isCharacterRotating)
        {
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(RotateBodyCo(_direction, duration, hasDirection, excuteCallback));
            }
        }
    }

    IEnumerator RotateBodyCo(Direction _direction, float duration, bool hasDirection, bool excuteCallback)
    {
        isCharacterRotating = true;

        this.direction = _direction;

        Quaternion initialRotation = body.transform.rotation;
        Quaternion targetRotation = Quaternion.identity;
        if (this.direction == Direction.Up)
        {
            targetRotation = Quaternion.Euler(0, 0, 0);
        }
        else if (this.direction == Direction.Right)
        {
            targetRotation = Quaternion.Euler(0, 90, 0);
        }
        else if (this.direction == Direction.Down)
        {
            targetRotation = Quaternion.Euler(0, 180, 0);
        }
        else if (this.direction == Direction.Left)
        {
            targetRotation = Quaternion.Euler(0, 270, 0);
        }

        float percent = 0;
        while (percent <= 1)
        {
            // A duration of 0 makes the step infinite, and Quaternion.Lerp clamps it, so the
            // rotation finishes in one frame.
            percent += Time.deltaTime * (1 / duration);
            body.transform.rotation = Quaternion.Lerp(initialRotation, targetRotation, percent);
            yield return null;
        }

        isCharacterRotating = false;

        if (excuteCallback)
        {
            OnCharacterRotateComplete();
        }
    }

    public virtual void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from)
    {
        // The damage number is shown before the dead check, so hits on a dead entity still
        // display.
        pm.pum.MakeCanvasMessageHud(gameObject.transform, damage.ToString(), Color.red, Vector3.zero);
        health -= damage;
        // The !dead guard keeps Die from running a second time when further hits arrive.
        if (health <= 0 && !dead)
        {
            Die(from);
        }
    }

    protected virtual void Die(string from)
    {
        dead = true;

        pm.mm.map.SetObjectData(this.mapNode, MapObjectType.empty);
        pm.mm.map.UpdateGridValues(this.mapNode);

        // This also halts any move or rotate coroutine mid-way, so isCharacterMoving and
        // isCharacterRotating keep whatever value they had.
        StopAllCoroutines();

        if (OnDeath != null)
        {
            OnDeath();
        }
    }
}
