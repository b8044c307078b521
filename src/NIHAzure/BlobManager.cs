/*
 * Uploads a posted web file into Azure Blob storage: one blob client is built from the connection
 * string, and PutBlob gets the container, creates it with public blob read access if missing, then
 * stores the file under folder/name.
 */
using System.Web;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace NIHAzure.Storage
{
    /// <summary>
    /// Azure Blob 저장소 업로드
    /// </summary>
    public class BlobManager
    {
        private readonly CloudBlobClient client;

        public BlobManager(string connectionString)
        {
            client = CloudStorageAccount.Parse(connectionString).CreateCloudBlobClient();
        }

        // container/folder/name 에 파일 저장 (컨테이너가 없으면 공개 읽기로 생성)
        public void PutBlob(string containerName, string name, HttpPostedFileBase file, string folder)
        {
            CloudBlobContainer container = client.GetContainerReference(containerName);
            container.CreateIfNotExists(BlobContainerPublicAccessType.Blob);

            // Folder "docs" and name "a.png" give the blob name "docs/a.png".
            CloudBlockBlob blob = container.GetBlockBlobReference(folder + "/" + name);
            // Set before the upload so the content type is sent with the blob.
            blob.Properties.ContentType = file.ContentType;
            blob.UploadFromStream(file.InputStream);
        }
    }
}
