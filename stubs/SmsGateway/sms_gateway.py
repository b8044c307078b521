# Stand-in for the SMS gateway that NihSms posts to (the text-message service of the
# live system cannot be had here). It takes NihSms's form post, decodes the message
# (to_message is the hex of the UTF-16BE text), appends number, text and time to an
# outbox file, and answers a body that begins with the status word (SUCCESS).
#
#   python3 sms_gateway.py PORT OUTBOX_FILE
import datetime
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs


class SmsHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        form = parse_qs(body, keep_blank_values=True)
        number = form.get("group_name", [""])[0]
        try:
            text = bytes.fromhex(form.get("to_message", [""])[0]).decode("utf-16-be")
        except ValueError:
            self.answer(400, "FAIL BADMESSAGE")
            return
        with open(self.server.outbox, "a", encoding="utf-8") as outbox:
            outbox.write("%s\t%s\t%s\n" % (number, text.replace("\n", " "), datetime.datetime.now().isoformat(timespec="seconds")))
        self.answer(200, "SUCCESS")

    def answer(self, status, text):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), SmsHandler)
    server.outbox = sys.argv[2]
    server.serve_forever()
