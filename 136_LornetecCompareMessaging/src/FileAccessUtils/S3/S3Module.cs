/*
 * Registers each S3 service as one shared instance per container, with IS3Client requests resolved
 * to S3Client.
 */
using Lornetec.Ioc;

namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
	public class S3Module : BaseIocModule
	{
		public override void Register(
			IocContainer container)
		{
			container.RegisterSingleton<AwsConfig>();

			container.RegisterSingleton<AmazonS3ClientFactory>();
			container.RegisterSingleton<ResultsKeyResolver>();
			container.RegisterSingleton<IS3Client, S3Client>();

		}
	}

}
