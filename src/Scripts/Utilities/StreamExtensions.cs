/*
 * Copies one stream to another in chunks of bufferSize bytes, reporting progress after every
 * write, until a read returns 0.
 */
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace BraviLor.Scripts.Utilities {
	public static class StreamExtensions {
		public static async UniTask CopyToAsync(this Stream source, Stream destination,
			long bufferSize, System.IProgress<float> progress, CancellationToken cancellationToken = default) {
			var buffer = new byte[bufferSize];
			long totalBytesRead = 0;

			int bytes;

			while ((bytes = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken))
			       != 0) {
				// Cancellation is checked before and after each write, so a cancel that arrives
				// between reads stops the copy with OperationCanceledException.
				cancellationToken.ThrowIfCancellationRequested();
				
				await destination.WriteAsync(buffer, 0, bytes, cancellationToken);
				totalBytesRead += bytes;
				progress.Report((float) totalBytesRead / bufferSize);
				
				cancellationToken.ThrowIfCancellationRequested();
			}
			
		}
	}
}
