/*
 * Plays a downloaded article movie full screen with hidden controls, starting it only when the
 * resolved path differs from the last one.
 */
using System;
using UnityEngine;

class MoviePlayer
{
    public Cyvanor.MovieDownload Download;
    string _Path;

    public MoviePlayer()
    {
    }

    public void Play(Cyvanor.ArticleMovie movie)
    {
        if (Download == null) return;
        // A null movie clears the remembered path so the same movie can play again.
        if (movie == null)
        {
            _Path = null;
            return;
        }

        string Path = Download.GetPath(movie.Name);
        if (Path == _Path)
        {
            return;
        }

        // パスが変わったら再生する
        _Path = Path;
        if (!String.IsNullOrEmpty(_Path))
        {
            Melvemex.Log.Singleton().Info = "MovieDownload.Play(): " + _Path;
            Handheld.PlayFullScreenMovie(_Path, Color.black, FullScreenMovieControlMode.Hidden);
        }
    }
}
