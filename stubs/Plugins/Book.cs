// Stand-in for the page-curl book view plug-in (Book + AutoFlip): no page mesh or curl drawing,
// only the page count and the timed flip that the story scene waits on.
using System;
using System.Collections;
using UnityEngine;

public class Book : MonoBehaviour
{
    /// <summary>The left page index of the open spread; each flip to the right adds 2.</summary>
    public int currentPage;

    /// <summary>Raised once after each completed page flip.</summary>
    public event Action flipFinished;

    /// <summary>Whether a page is turning now.</summary>
    public bool IsFlipping { get; internal set; }

    internal void FinishFlip(int pageStep)
    {
        currentPage += pageStep;
        IsFlipping = false;
        if (flipFinished != null)
            flipFinished();
    }
}

/// <summary>Turns the Book's pages by itself, each over PageFlipTime seconds (scaled time).</summary>
public class AutoFlip : MonoBehaviour
{
    public Book ControledBook;
    public float PageFlipTime = 1f;

    /// <summary>Turns the right page over to the left (next spread); ignored while a page turns.</summary>
    public void FlipRightPage()
    {
        Book book = ControledBook != null ? ControledBook : GetComponent<Book>();
        if (book == null || book.IsFlipping)
            return;
        book.IsFlipping = true;
        StartCoroutine(Flip(book, 2));
    }

    IEnumerator Flip(Book book, int pageStep)
    {
        yield return new WaitForSeconds(PageFlipTime);
        book.FinishFlip(pageStep);
    }
}
