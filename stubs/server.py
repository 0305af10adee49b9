# 替身: 学校的更新服务器. 在 127.0.0.1 上提供 /upfile/client/ 下的文件, 以及 check.ashx?f=NAME
# (文件的 MD5, 与 VersionCheck.GetMD5Key 相同的写法: 每字节十六进制, 不补零). 用法: python3 server.py PORT
import hashlib, http.server, os, sys, urllib.parse

root = os.path.dirname(os.path.abspath(__file__))

class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args):
        super().__init__(*args, directory=root)

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        if url.path != '/upfile/client/check.ashx':
            return super().do_GET()
        name = os.path.basename(urllib.parse.parse_qs(url.query)['f'][0])
        with open(os.path.join(root, 'upfile', 'client', name), 'rb') as f:
            body = ''.join(format(b, 'x') for b in hashlib.md5(f.read()).digest()).encode()
        self.send_response(200)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
